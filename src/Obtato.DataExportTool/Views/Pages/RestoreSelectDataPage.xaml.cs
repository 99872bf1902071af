/*
 * Copies the drive radio button's checked state into the view model's UseObtatoDrive.
 */
using Obtato.DataExportTool.Controls;
using Obtato.DataExportTool.ViewModels.Pages;
using System.Windows;
using System.Windows.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    public partial class RestoreSelectDataPage : LoadedNotifierPage
    {
        public RestoreSelectDataPage() : base()
        {
            InitializeComponent();
        }

        private void radioDrive_Checked(object sender, RoutedEventArgs e)
        {
            var radio = sender as RadioButton;
            if (radio != null)
            {
                if (DataContext is RestoreSelectDataPageViewModel vm)
                {
                    // A null IsChecked counts as false.
                    vm.UseObtatoDrive = radio.IsChecked ?? false;
                }
            }
        }
    }
}
