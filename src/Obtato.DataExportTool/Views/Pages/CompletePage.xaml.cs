/*
 * Code-behind that only initializes its XAML content, inheriting everything else from
 * LoadedNotifierPage.
 */
using Obtato.DataExportTool.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    /// <summary>
    /// CompletePage.xaml の相互作用ロジック
    /// </summary>
    public partial class CompletePage : LoadedNotifierPage
    {
        public CompletePage()
        {
            InitializeComponent();
        }
    }
}
