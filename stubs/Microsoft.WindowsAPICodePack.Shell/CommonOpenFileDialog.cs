// 代替実装（スタブ）: Microsoft.WindowsAPICodePack-Shell は NuGet から入手できないため、
// 呼び出されているメンバーだけを .NET Framework 標準のフォルダ選択・ファイル選択ダイアログで実装する。
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// フォルダまたはファイルを選択するダイアログ。
    /// </summary>
    public class CommonOpenFileDialog
    {
        /// <summary>
        /// フォルダを選択するかどうか（偽の場合はファイルを選択する）。
        /// </summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// 最初に表示するフォルダ。
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// 複数のファイルを選択できるかどうか。
        /// </summary>
        public bool Multiselect { get; set; }

        /// <summary>
        /// ファイルの種類の絞り込み。
        /// </summary>
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>
        /// 選択したフォルダまたはファイルのパス。
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// ダイアログを表示する。
        /// </summary>
        /// <param name="ownerWindow">親ウィンドウ。</param>
        /// <returns>選択した場合は Ok、それ以外は Cancel。</returns>
        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            if (this.IsFolderPicker)
            {
                // This folder picker is shown without the ownerWindow argument, unlike the library
                // class, which uses the given window as the dialog's owner.
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = this.InitialDirectory })
                {
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }

                    this.FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = this.InitialDirectory,
                Multiselect = this.Multiselect,
                Filter = string.Join("|", this.Filters.Select(d => d.DisplayName + "|" + d.ExtensionList))
            };
            if (fileDialog.ShowDialog(ownerWindow) != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            this.FileName = fileDialog.FileName;
            return CommonFileDialogResult.Ok;
        }
    }

    /// <summary>
    /// ファイルの種類の絞り込み。
    /// </summary>
    public class CommonFileDialogFilter
    {
        /// <summary>
        /// 表示名。
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// 拡張子のパターン（例: *.zip）。
        /// </summary>
        public string ExtensionList { get; }

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        /// <param name="displayName">表示名。</param>
        /// <param name="extensionList">拡張子のパターン。</param>
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            this.DisplayName = displayName;
            this.ExtensionList = extensionList;
        }
    }

    /// <summary>
    /// ダイアログの結果。
    /// </summary>
    public enum CommonFileDialogResult
    {
        /// <summary>
        /// 選択した。
        /// </summary>
        Ok = 1,

        /// <summary>
        /// 取り消した。
        /// </summary>
        Cancel = 2,
    }
}
