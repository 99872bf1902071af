/*
 * Shows the conflicting items that the restore expand step found in
 * MainModel.Instance.RestoreReplace, and offers bulk commands that set every item to overwrite,
 * skip or rename. OnNext runs ExecuteReplace through ProgressWorkerModel while a modal progress
 * window is shown. It stays on this page when the replace fails or is cancelled. Only on success
 * does it defer to base.OnNext, and NextPage sends the user to the rename result page when any
 * item was renamed, or to the completion page otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Exceptions;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Views;

namespace Obtato.DataExportTool.ViewModels.Pages {
    internal class RestoreReplacementPageViewModel : BasePageViewModel {
        private readonly Page RenameResultPage;
        private readonly Page ComplatePage;

        /// <summary>
        /// Null when RestoreReplace or its item list is null.
        /// </summary>
        public IEnumerable<ReplacementItem> Items => MainModel.Instance.RestoreReplace?.ReplacementItems;

        public DelegateCommand ApplyOverwriteCommand { get; }
        public DelegateCommand ApplySkipCommand { get; }
        public DelegateCommand ApplyRenameCommand { get; }

        public override Page NextPage {
            get {
                // The `!= true` test treats a null Items the same as having no renamed items, so
                // both go to the completion page.
                if (this.Items?.Any(d => d.IsRename) != true) {
                    return this.ComplatePage;
                }
                return this.RenameResultPage;
            }
        }

        public RestoreReplacementPageViewModel(MainViewModel viewModel, Page backPage, Page renameResultPage, Page complatePage) : base(viewModel, backPage) {
            this.RenameResultPage = renameResultPage;
            this.ComplatePage = complatePage;
            this.ApplyOverwriteCommand = new DelegateCommand(ApplyOverwrite);
            this.ApplySkipCommand = new DelegateCommand(ApplySkip);
            this.ApplyRenameCommand = new DelegateCommand(ApplyRename);
        }

        public override void Refresh() {
            this.OnPropertyChanged(nameof(Items));
        }

        public override bool OnNext() {
            var logger = new Logger();
            try {
                // 重複ファイルリネーム処理の実行
                var viewModel = new ProgressViewModel();
                viewModel.SetProgressTitle(Properties.Resources.CaptionRestore);

                var cancelToken = viewModel.CancelationToken;
                // Cancel stops the worker and logs the interruption; a cancelled run ends in the
                // OperationCanceledException catch.
                cancelToken.CallbackHandlers.Add(() => {
                    ProgressWorkerModel.Instance.Cancel();
                    logger.Info(MaintenanceCode.Backup, "ユーザー操作によって処理が中断されました。");
                });
                var window = new ProgressWindow() {
                    Owner = Application.Current.MainWindow,
                    DataContext = viewModel
                };

                // 処理の実行
                Logics.ZipCommandResult result = default;
                // result stays at its default if the worker throws, but LatestException is checked
                // before result is read.
                ProgressWorkerModel.Instance.Run(() => {
                    result = MainModel.Instance.RestoreReplace.ExecuteReplace(viewModel.SetProgressMessage, cancelToken);
                }, () => {
                    window.Close();
                });

                // Returns only after the completion callback closes the window.
                window.ShowDialog();

                // 処理の終了
                if (ProgressWorkerModel.Instance.LatestException != null) {
                    throw ProgressWorkerModel.Instance.LatestException;
                }

                // 処理結果
                if (result.IsSuccess == false) {
                    if (!string.IsNullOrEmpty(result.Message)) {
                        MessageModel.Instance.ShowWarningMessage(result.Message);
                    }
                    return false;
                }

                return base.OnNext();
            }
            catch (OperationCanceledException) {
                // 何もしない
                return false;
            }
            catch (Exception ex) {
                logger.Error(MaintenanceCode.Backup, "復元処理中にエラーが発生しました。", ex);
                return false;
            }
        }

        /// <summary>
        /// 重複リネーム処理 - 全てに上書きを適用
        /// </summary>
        private void ApplyOverwrite() {
            // Each item gets the same choice, replacing any choice made earlier for a single item.
            foreach (var item in this.Items) {
                item.SetIsOverwrite();
            }
        }

        /// <summary>
        /// 重複リネーム処理 - 全てに復元しないを適用
        /// </summary>
        private void ApplySkip() {
            foreach (var item in this.Items) {
                item.SetIsSkip();
            }
        }

        /// <summary>
        /// 重複リネーム処理 - 全てにリネーム保存を適用
        /// </summary>
        private void ApplyRename() {
            foreach (var item in this.Items) {
                item.SetIsRename();
            }
        }
    }
}
