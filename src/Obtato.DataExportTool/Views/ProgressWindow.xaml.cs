/*
 * Ties the view model's lifetime to the window: when the window closes, its DataContext is
 * disposed if it implements IDisposable.
 */
using System;
using System.Windows;
using Obtato.DataExportTool.ViewModels;

namespace Obtato.DataExportTool.Views
{
    /// <summary>
    /// ProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();

            // Window Close イベントにより、Dispose を呼び出す
            this.Closed += ProgressWindow_Closed;
        }

        // Window Close イベントにより、Dispose を呼び出す
        private void ProgressWindow_Closed(object sender, EventArgs e)
        {
            // Detaching the handler keeps it from running again for this instance.
            this.Closed -= ProgressWindow_Closed;

            // A DataContext that is null or not disposable is left as it is.
            var disposable = this.DataContext as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
