/*
 * Code-behind that only builds the page's XAML content; further behaviour comes from the
 * LoadedNotifierPage base class.
 */
using Obtato.DataExportTool.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    /// <summary>
    /// BackupExecutePage.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupExecutePage : LoadedNotifierPage
    {
        public BackupExecutePage()
        {
            InitializeComponent();
        }
    }
}
