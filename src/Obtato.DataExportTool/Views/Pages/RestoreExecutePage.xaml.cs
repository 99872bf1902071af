/*
 * Code-behind that only builds the page from its XAML; the LoadedNotifierPage base supplies
 * anything further.
 */
using Obtato.DataExportTool.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    /// <summary>
    /// RestoreExecutePage.xaml の相互作用ロジック
    /// </summary>
    public partial class RestoreExecutePage : LoadedNotifierPage
    {
        public RestoreExecutePage()
        {
            InitializeComponent();
        }
    }
}
