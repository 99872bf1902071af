/*
 * Holds the title, message and cancel state for a progress display. The Set methods apply each
 * change through Application.Current.Dispatcher.Invoke, which runs the change on the UI thread and
 * blocks the caller until it is done. CancelCommand is enabled while cancelling is allowed. When
 * run, it signals the CancelationCommand token that the object exposes, and Dispose disposes that
 * token.
 */
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Models;
using System;
using System.Windows;

namespace Obtato.DataExportTool.ViewModels
{
    internal class ProgressViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Starts as true, so cancelling is allowed until SetEnableCancel(false) is called.
        /// </summary>
        private bool IsEnableCancel = true;

        public string ProgressTitle
        {
            get { return _ProgressTitle; }
            set { this.RaisePropertyChangedIfSet(ref _ProgressTitle, value); }
        }
        private string _ProgressTitle;

        public string ProgressMessage
        {
            get { return _ProgressMessage; }
            set { this.RaisePropertyChangedIfSet(ref _ProgressMessage, value); }
        }
        private string _ProgressMessage;

        public CancelationCommand CancelationToken { get; private set; }

        public DelegateCommand<Window> CancelCommand { get; }

        public ProgressViewModel()
        {
            // The command takes a Window parameter. Running it only signals the token.
            CancelCommand = new DelegateCommand<Window>(Cancel, CanCancel);
            CancelationToken = new CancelationCommand();
        }

        public void SetProgressTitle(string title)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressTitle = title;
            }));
        }

        public void SetProgressMessage(string progressMessage)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressMessage = progressMessage;
            }));
        }

        public void SetEnableCancel(bool isEnable)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                IsEnableCancel = isEnable;
                // The command is told to query CanCancel again, so the cancel button picks up the
                // new state.
                CancelCommand.RaiseCanExecuteChanged();
            }));
        }

        private bool CanCancel(Window owner)
        {
            return IsEnableCancel;
        }
        private void Cancel(Window owner)
        {
            CancelationToken.DoCancel();
        }

        public void Dispose()
        {
            CancelationToken?.Dispose();
        }
    }
}
