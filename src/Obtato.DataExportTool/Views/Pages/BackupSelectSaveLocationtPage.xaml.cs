/*
 * Code-behind for the save-location page; its only logic copies a radio button's checked state
 * into the view model's UseObtatoDrive flag.
 */
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Controls;
using Obtato.DataExportTool.ViewModels.Pages;

namespace Obtato.DataExportTool.Views.Pages
{
    /// <summary>
    /// BackupSelectSaveLocationtPage.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupSelectSaveLocationtPage : LoadedNotifierPage
    {
        public BackupSelectSaveLocationtPage()
        {
            InitializeComponent();
        }

        private void radioDrive_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                var viewModel = this.DataContext as BackupSelectSaveLocationPageViewModel;
                if (viewModel != null)
                {
                    // IsChecked is a nullable bool, so == true turns null into false; nothing
                    // happens if sender or DataContext has another type.
                    viewModel.UseObtatoDrive = radioButton.IsChecked == true;
                }
            }
        }
    }
}
