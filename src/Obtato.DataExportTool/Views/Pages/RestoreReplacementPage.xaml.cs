/*
 * When the list view loads, sizes its grid columns. Columns 2 to 4 each get the widest of the last
 * three columns' current widths times 0.99, and columns 0 and 1 share the remaining width 40 to
 * 60.
 */
using System.Linq;
using Obtato.DataExportTool.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    public partial class RestoreReplacementPage : LoadedNotifierPage
    {
        public RestoreReplacementPage() : base()
        {
            InitializeComponent();
        }
        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;
            var grid = listView?.View as GridView;
            if (grid != null)
            {
                var lastColumnCount = 3;
                // For example, last-three widths of 80, 100 and 90 give a maximum of 100, which
                // becomes 300. Each of those three columns then gets 99.
                var lastColoumnWidth = grid.Columns.Reverse().Take(lastColumnCount).Max(x => x.ActualWidth) * lastColumnCount;
                var otherColwidth = lastColoumnWidth * 0.33;
                // With a ListView 800 wide, a scroll bar 17 wide and 300 from above, the rest is
                // 476, so column 0 gets 190.4 and column 1 gets 285.6.
                var restWidth = listView.ActualWidth - (SystemParameters.VerticalScrollBarWidth + lastColoumnWidth + 7);
                grid.Columns[0].Width = restWidth * 0.4;
                grid.Columns[1].Width = restWidth * 0.6;
                // Indices 0 to 4 are written, so the grid needs at least five columns.
                AdjustHeader(grid.Columns[2], otherColwidth);
                AdjustHeader(grid.Columns[3], otherColwidth);
                AdjustHeader(grid.Columns[4], otherColwidth);
            }
        }
        private void AdjustHeader(GridViewColumn column, double columnWidth)
        {
            column.Width = columnWidth;
        }
    }
}
