/*
 * Code-behind for the restore file-selection page; when its list view loads, it splits the usable
 * width 60/40 between the first two grid columns.
 */
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    /// <summary>
    /// RestoreFileSelectPage.xaml の相互作用ロジック
    /// </summary>
    public partial class RestoreFileSelectPage : LoadedNotifierPage
    {
        public RestoreFileSelectPage()
        {
            InitializeComponent();
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;

            var gridView = listView?.View as GridView;

            //★列の幅を設定
            if (gridView != null)
            {
                // Leaves room for a vertical scroll bar plus 7 units; e.g. a width of 500 with a
                // 17 bar gives 476, so the columns get 285.6 and 190.4.
                var availableWidth = listView.ActualWidth - (SystemParameters.VerticalScrollBarWidth + 7);
                
                gridView.Columns[0].Width = availableWidth * 0.6;
                gridView.Columns[1].Width = availableWidth * 0.4;
            }
        }
    }
}
