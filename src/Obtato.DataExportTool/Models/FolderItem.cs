/*
 * Wraps a DirectoryInfo with a selection flag for binding. Both setters go through BindableBase's
 * RaisePropertyChangedIfSet, and the constructor assigns the folder through the Info setter rather
 * than the field.
 */
namespace Obtato.DataExportTool.Models
{
    using System.IO;

    public class FolderItem : BindableBase
    {
        private bool _IsSelected;
        private DirectoryInfo _Info;

        public bool IsSelected
        {
            get => _IsSelected;
            set => _ = this.RaisePropertyChangedIfSet(ref _IsSelected, value);
        }

        public DirectoryInfo Info
        {
            get => _Info;
            set => _ = this.RaisePropertyChangedIfSet(ref _Info, value);
        }

        public FolderItem(DirectoryInfo info)
        {
            Info = info;
        }
    }
}
