/*
 * Code-behind whose constructor only loads the XAML-defined content; any other behaviour belongs
 * to the markup or the LoadedNotifierPage base.
 */
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    /// <summary>
    /// BackupSelectFolderPage.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupSelectFolderPage : LoadedNotifierPage
    {
        public BackupSelectFolderPage()
        {
            InitializeComponent();
        }
    }
}
