/*
 * Runs a page-by-page wizard. The constructor builds every page once and gives each page a view
 * model that holds this object and the pages it can move to. The current page's view model, found
 * through the page's DataContext, supplies the back and next targets, can refuse to move forward,
 * and carries out Execute. After each move, this object asks the new page whether Next is enabled.
 * It then raises the Show properties, because they are computed from the current page and have no
 * stored value.
 */
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Properties;
using Obtato.DataExportTool.ViewModels.Pages;
using Obtato.DataExportTool.Views.Pages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obtato.DataExportTool.ViewModels
{
    internal class MainViewModel : BindableBase
    {
        /// <summary>
        /// Worked out again on every read. It is null when there is no page or when the DataContext
        /// is not a BasePageViewModel; in that case the Show properties return false and navigation
        /// does not move.
        /// </summary>
        private BasePageViewModel CurrentViewModel { get { return CurrentPage?.DataContext as BasePageViewModel; } }

        public Page CurrentPage
        {
            get { return _CurrentPage; }
            // Changing the page does not refresh the Show properties or Next enablement by itself;
            // NextPage and BackPage raise those afterwards.
            set { this.RaisePropertyChangedIfSet(ref _CurrentPage, value); }
        }
        private Page _CurrentPage;

        public bool IsEnableNextButton
        {
            get { return _IsEnableNextButton; }
            set
            {
                this.RaisePropertyChangedIfSet(ref _IsEnableNextButton, value);
                // NextCommand's CanExecute reads this field, so the command must be told to query
                // it again. This also means NextCommand has to exist before the first assignment.
                NextCommand.RaiseCanExecuteChanged();
            }
        }
        private bool _IsEnableNextButton;

        public bool IsFocusedNext
        {
            get { return _IsFocusedNext; }
            set { this.RaisePropertyChangedIfSet(ref _IsFocusedNext, value); }
        }
        private bool _IsFocusedNext;


        public bool IsFocusedExecute
        {
            get { return _IsFocusedExecute; }
            set { this.RaisePropertyChangedIfSet(ref _IsFocusedExecute, value); }
        }
        private bool _IsFocusedExecute;


        public bool IsFocusedComplete
        {
            get { return _IsFocusedComplete; }
            set { this.RaisePropertyChangedIfSet(ref _IsFocusedComplete, value); }
        }
        private bool _IsFocusedComplete;

        public DelegateCommand<Window> CloseCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand NextCommand { get; }
        public DelegateCommand ExecuteCommand { get; }
        public DelegateCommand CompleteCommand { get; }

        public bool IsShowBackButton
        {
            get { return CurrentViewModel?.IsShowBackButton ?? false; }
        }

        public bool IsShowNextButton
        {
            get { return CurrentViewModel?.IsShowNextButton ?? false; }
        }

        public bool IsShowExecuteButton
        {
            get { return CurrentViewModel?.IsShowExecuteButton ?? false; }
        }

        public bool IsShowCompleteButton
        {
            get { return CurrentViewModel?.IsShowCompleteButton ?? false; }
        }

        /// <summary>
        /// The message text says that help could not be opened.
        /// </summary>
        public ShowWebCommand HelpCommand { get; } = 
            new ShowWebCommand(Resources.URL_FAQPage, MaintenanceCode.Application, "ヘルプを開くことができませんでした。");

        public MainViewModel()
        {
            CloseCommand = new DelegateCommand<Window>(Close);
            BackCommand = new DelegateCommand(BackPage);
            // The Next button can run only while IsEnableNextButton is true.
            NextCommand = new DelegateCommand(NextPage, () => IsEnableNextButton );
            ExecuteCommand = new DelegateCommand(Execute);
            // Closes the application's main window, not a window passed in as a parameter.
            CompleteCommand = new DelegateCommand(() => { Close(Application.Current.MainWindow); });

            // Each page type gets exactly one instance, created up front and reused. Going back to
            // a page shows the same page object with the view model assigned here.
            var pages = new Dictionary<Type, Page>()
            {
                { typeof(StartPage), new StartPage() },
                { typeof(BackupSelectFolderPage), new BackupSelectFolderPage() },
                { typeof(BackupSelectSaveLocationtPage), new BackupSelectSaveLocationtPage() },
                { typeof(BackupExecutePage), new BackupExecutePage() },
                { typeof(RestoreSelectDataPage), new RestoreSelectDataPage() },
                { typeof(RestoreFileSelectPage), new RestoreFileSelectPage() },
                { typeof(RestoreExecutePage), new RestoreExecutePage() },
                { typeof(RestoreReplacementPage), new RestoreReplacementPage() },
                { typeof(RestoreRenameResultPage), new RestoreRenameResultPage() },
                { typeof(CompletePage), new CompletePage() },
            };
            
            // The lookups run after the dictionary is complete, so every target page already
            // exists when a view model receives it. The start page branches into the backup flow
            // or the restore flow.
            pages[typeof(StartPage)].DataContext = 
                new StartPageViewModel(this, pages[typeof(BackupSelectFolderPage)], pages[typeof(RestoreSelectDataPage)]);
            pages[typeof(BackupSelectFolderPage)].DataContext =
                new BackupSelectFolderPageViewModel(this, pages[typeof(StartPage)], pages[typeof(BackupSelectSaveLocationtPage)]);
            pages[typeof(BackupSelectSaveLocationtPage)].DataContext = 
                new BackupSelectSaveLocationPageViewModel(this, pages[typeof(BackupSelectFolderPage)], pages[typeof(BackupExecutePage)]);
            pages[typeof(BackupExecutePage)].DataContext =
                new BackupExecutePageViewMocel(this,
                    pages[typeof(BackupSelectSaveLocationtPage)], 
                    pages[typeof(BackupSelectFolderPage)], 
                    pages[typeof(CompletePage)]);

            pages[typeof(RestoreSelectDataPage)].DataContext =
                 new RestoreSelectDataPageViewModel(this,
                    pages[typeof(StartPage)],
                    pages[typeof(RestoreFileSelectPage)],
                    pages[typeof(RestoreExecutePage)]);
            pages[typeof(RestoreFileSelectPage)].DataContext =
                new RestoreFileSelectPageViewModel(this,
                    pages[typeof(RestoreSelectDataPage)],
                    pages[typeof(RestoreExecutePage)]);
            pages[typeof(RestoreExecutePage)].DataContext =
                new RestoreExecutePageViewModel(this,
                    pages[typeof(RestoreSelectDataPage)],
                    pages[typeof(RestoreReplacementPage)],
                    pages[typeof(CompletePage)]);
            pages[typeof(RestoreReplacementPage)].DataContext =
                new RestoreReplacementPageViewModel(this,
                    pages[typeof(RestoreExecutePage)],
                    pages[typeof(RestoreRenameResultPage)],
                    pages[typeof(CompletePage)]);

            // This view model is given only CompletePage as a target page.
            pages[typeof(RestoreRenameResultPage)].DataContext =
                new RestoreRenameResultPageViewModel(this, pages[typeof(CompletePage)]);

            pages[typeof(CompletePage)].DataContext = new CompletePageViewModel(this);

            CurrentPage = pages[typeof(StartPage)];

            // Set after the commands are created, because the setter calls
            // NextCommand.RaiseCanExecuteChanged. The start value is a fixed true rather than a
            // value asked from the start page's view model.
            IsEnableNextButton = true;
        }

        /// <summary>
        /// ページの遷移ボタンを使用可能状態に変更します。
        /// </summary>
        public void RaiseIsEnableNextButton()
        {
            // If there is no page view model, the current enablement stays as it was.
            var vm = CurrentPage?.DataContext as BasePageViewModel;
            if (vm != null)
            {
                IsEnableNextButton = vm.IsEnableNextButton();
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 実行処理を行います。
        /// </summary>
        private void Execute()
        {
            var vm = CurrentPage?.DataContext as BasePageViewModel;
            if (vm != null)
            {
                // Does nothing when the current page has no BasePageViewModel.
                vm.OnExecute();
            }
        }

        /// <summary>
        /// ウインドウを閉じます。
        /// </summary>
        /// <param name="window">　閉じるウインドウ</param>
        private void Close(Window window)
        {
            // A null window is ignored.
            window?.Close();
        }

        /// <summary>
        /// ページを進みます。
        /// </summary>
        private void NextPage()
        {
            // 次ページへの遷移はViewModel側で拒否することができる
            if(CurrentViewModel != null){
                // OnNext runs before the page is left. When it returns false, the page stays and
                // the buttons are not refreshed.
                if (CurrentViewModel.OnNext() == false)
                {
                    return;
                }
            }
            // If there is no next page, the page stays but the buttons are still refreshed.
            if (CurrentViewModel?.NextPage != null)
            {
                CurrentPage = CurrentViewModel.NextPage;
            }
            // Runs after the page change, so both the enablement and the visibility reflect the
            // new page.
            RaiseIsEnableNextButton();
            RaiseNavigationButtons();
        }

        /// <summary>
        /// ページを戻ります。
        /// </summary>
        private void BackPage()
        {
            // Unlike NextPage, going back has no check that lets the view model refuse.
            if (CurrentViewModel?.BackPage != null)
            {
                CurrentPage = CurrentViewModel.BackPage;
            }
            RaiseIsEnableNextButton();
            RaiseNavigationButtons();
        }

        /// <summary>
        /// These notifications are needed because the four Show properties are computed from
        /// CurrentViewModel and raise no change events of their own.
        /// </summary>
        private void RaiseNavigationButtons()
        {
            OnPropertyChanged(nameof(IsShowBackButton));
            OnPropertyChanged(nameof(IsShowNextButton));
            OnPropertyChanged(nameof(IsShowExecuteButton));
            OnPropertyChanged(nameof(IsShowCompleteButton));
        }
    }
}
