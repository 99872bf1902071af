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
            var sender2 = sender as ListView;

            var gridView = sender2?.View as GridView;

            //★列の幅を設定
            if (gridView != null)
            {
                var availableWidth = sender2.ActualWidth - (SystemParameters.VerticalScrollBarWidth + 7);
                
                gridView.Columns[0].Width = availableWidth * 0.6;
                gridView.Columns[1].Width = availableWidth * 0.4;
            }
        }
    }
}
