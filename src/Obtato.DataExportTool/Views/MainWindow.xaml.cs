/*
 * Builds the main window and sets a new MainViewModel as its DataContext, so its bindings resolve
 * against that instance.
 */
using Obtato.DataExportTool.ViewModels;

namespace Obtato.DataExportTool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // ViewModel の取得
            this.DataContext = new MainViewModel();
        }
    }
}
