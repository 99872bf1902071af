/*
 * Runs the restore step of the wizard: the user picks a target folder, then OnExecute runs
 * ExecuteInternal through ProgressWorkerModel.Instance.Run while a modal ProgressWindow is shown.
 * In drive mode, ExecuteInternal checks the connection and downloads the selected migration file
 * into the temp folder. It then expands the archive through a new ReplaceCommand kept in
 * MainModel.Instance.RestoreReplace, and applies the replace at once when there are no conflicting
 * items. On failure, ExecuteInternal hands back a warning through callbackComplete, which
 * OnExecute invokes after the dialog has closed. NextPage then reads RestoreReplace to route
 * either to the replacement page or to the completion page.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Exceptions;
using Obtato.DataExportTool.Interfaces;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Logics;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Properties;
using Obtato.DataExportTool.Views;

namespace Obtato.DataExportTool.ViewModels.Pages {
    internal class RestoreExecutePageViewModel : BasePageViewModel, IRefreshView {
        private readonly Page ReplacementPage;
        private readonly Page CompletePage;

        /// <summary>
        /// Read from the shared model and not stored here, so the view only sees a change when
        /// Refresh raises it.
        /// </summary>
        public bool UseObtatoDrive => MainModel.Instance.UseObtatoDrive;

        private string _RestoreFolder;
        public string RestoreFolder {
            get => _RestoreFolder;
            set => RaisePropertyChangedIfSet(ref _RestoreFolder, value);
        }

        public DelegateCommand FolderBrowseCommand { get; }

        /// <summary>
        /// The Execute button replaces Next here; on success OnExecute moves on itself by running
        /// the parent's NextCommand.
        /// </summary>
        public override bool IsShowNextButton => false;
        public override bool IsShowBackButton => true;
        public override bool IsShowExecuteButton => true;
        public override bool IsShowCompleteButton => false;

        /// <summary>
        /// Decided at read time from the ReplaceCommand that ExecuteInternal stored. Any item with
        /// a conflict goes to the replacement page, where the user settles each conflict.
        /// </summary>
        public override Page NextPage {
            get {
                if (MainModel.Instance.RestoreReplace.HasReplacementItems) {
                    return ReplacementPage;
                }
                else {
                    return CompletePage;
                }
            }
        }

        /// <summary>
        /// In drive mode this is the migration file's name, or null when none is selected.
        /// Otherwise the directory is stripped from the local path, e.g. "C:\data\backup.zip" gives
        /// "backup.zip". The empty-string fallback keeps Path.GetFileName from receiving null.
        /// </summary>
        public string SelectedZip {
            get {
                if (MainModel.Instance.UseObtatoDrive) {
                    return MainModel.Instance.SelectedMigrationFile?.FileName;
                }
                else {
                    return Path.GetFileName(MainModel.Instance.SelectedLocalZipFile ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Same two modes as SelectedZip, but returns the folder part, e.g. "C:\data\backup.zip"
        /// gives "C:\data".
        /// </summary>
        public string SelectedFolder {
            get {
                if (MainModel.Instance.UseObtatoDrive) {
                    return MainModel.Instance.SelectedMigrationFile?.FolderPath;
                }
                else {
                    return Path.GetDirectoryName(MainModel.Instance.SelectedLocalZipFile ?? string.Empty);
                }
            }
        }

        public RestoreExecutePageViewModel(MainViewModel viewModel, Page backPage, Page replacementPage, Page completePage) : base(viewModel, backPage) {
            this.ReplacementPage = replacementPage;
            this.CompletePage = completePage;
            this.FolderBrowseCommand = new DelegateCommand(FolderBrowse);
            // The target folder starts at the base page's DefaultFolder, and focus is placed on
            // the Execute button.
            this.RestoreFolder = this.DefaultFolder;
            this.IsFocusedExecute = true;
        }

        /// <summary>
        /// Directory.Exists returns false for a null, empty or missing path, so the button stays
        /// disabled until RestoreFolder names a real folder.
        /// </summary>
        public override bool IsEnableNextButton() {
            return Directory.Exists(RestoreFolder);
        }

        /// <summary>
        /// These three properties derive from MainModel and have no setters here, so the view
        /// updates only when the page is refreshed.
        /// </summary>
        public override void Refresh() {
            this.OnPropertyChanged(nameof(UseObtatoDrive));
            this.OnPropertyChanged(nameof(SelectedZip));
            this.OnPropertyChanged(nameof(SelectedFolder));
        }

        private void FolderBrowse() {
            var dialog = new CommonOpenFileDialog {
                IsFolderPicker = true,
                InitialDirectory = string.IsNullOrEmpty(this.RestoreFolder) ?
                    this.DefaultFolder : this.RestoreFolder,
                Multiselect = false,
            };
            // A cancelled dialog leaves RestoreFolder unchanged.
            if (dialog.ShowDialog(Application.Current.MainWindow) == CommonFileDialogResult.Ok) {
                RestoreFolder = dialog.FileName;
            }
        }

        public override bool OnExecute() {
            var logger = new Logger();
            try {
                // 復元の実行
                var viewModel = new ProgressViewModel();
                viewModel.SetProgressTitle(Resources.CaptionRestore);

                logger.Info(MaintenanceCode.Restore, "復元処理を開始します。");

                var cancelToken = viewModel.CancelationToken;
                // Pressing cancel in the progress window stops the worker and logs the
                // interruption. ExecuteInternal then notices IsCancel and throws
                // OperationCanceledException.
                cancelToken.CallbackHandlers.Add(() => {
                    ProgressWorkerModel.Instance.Cancel();
                    logger.Info(MaintenanceCode.Restore, "ユーザー操作によって処理が中断されました。");
                });
                var window = new ProgressWindow() {
                    Owner = Application.Current.MainWindow,
                    DataContext = viewModel
                };
                // The main window handle is taken here, before the work starts, and passed to the
                // download as its parent window.
                var hwnd = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;

                // 処理の実行
                var ret = false;
                // ExecuteInternal assigns this through ref inside the lambda. Because it is a
                // captured local, the assignment is visible here after the dialog returns.
                Action callbackComplete = null;
                ProgressWorkerModel.Instance.Run(() => {
                    // 復元上書き管理用インスタンス
                    MainModel.Instance.RestoreReplace = new ReplaceCommand(this.RestoreFolder);

                    ret = this.ExecuteInternal(hwnd, viewModel.SetProgressMessage, cancelToken, ref callbackComplete, logger);

                }, () => {
                    // Closing the window in the completion callback is what lets ShowDialog below
                    // return.
                    window.Close();
                });

                // Blocks until the worker finishes, so ret, callbackComplete and LatestException
                // are read only after the work is done.
                window.ShowDialog();

                // 処理の終了
                if (ProgressWorkerModel.Instance.LatestException != null) {
                    // Rethrowing moves worker errors into the catches below. A cancellation ends
                    // silently as false, and any other exception is logged and also returns false.
                    throw ProgressWorkerModel.Instance.LatestException;
                }
                if (ret) {
                    // 正常終了した場合

                    logger.Info(MaintenanceCode.Restore, "復元処理が完了しました。");

                    // Advancing through NextCommand lets NextPage choose between the replacement
                    // page and the completion page.
                    this.ParentViewModel.NextCommand.Execute(null);
                }
                else {
                    // 予期せぬ処理中断
                    logger.Error(MaintenanceCode.Restore, "復元の実行に失敗しました。");

                    // The warning prepared by ExecuteInternal is shown only now, after the
                    // progress window has closed.
                    if (callbackComplete != null) callbackComplete.Invoke();
                }

                return ret;
            }
            catch (OperationCanceledException) {
                // 何もしない
                return false;
            }
            catch (Exception ex) {
                logger.Error(MaintenanceCode.Restore, "復元の実行に失敗しました。", ex);
                return false;
            }
        }

        /// <summary>
        /// 復元の実行
        /// </summary>
        /// <param name="hwnd">親ウィンドウのハンドル</param>
        /// <param name="callbackProgress">進捗メッセージ通知用コールバック</param>
        /// <param name="cancelToken">中断要求管理クラスのインスタンス</param>
        /// <param name="callbackComplete">復元処理完了時コールバック</param>
        /// <param name="logger">ロガー</param>
        /// <returns>復元設定の実行に成功し続行する場合、true</returns>
        private bool ExecuteInternal(IntPtr hwnd, Action<string> callbackProgress, CancelationCommand cancelToken, ref Action callbackComplete, Logger logger) {
            // The connection check only runs in drive mode; local archives skip it.
            if (UseObtatoDrive) {
                // 弥生ドライブオフライン状態をチェック
                if (callbackProgress != null) callbackProgress.Invoke("インターネット接続を確認中...");
                if (!CommonUtil.IsOnline()) {
                    callbackComplete = () => {
                        MessageModel.Instance.ShowWarningMessage(Resources.MSG009);
                    };
                    return false;
                }
            }

            // Defaults to the local archive; in drive mode it is replaced by a temp path below.
            var srcPath = MainModel.Instance.SelectedLocalZipFile;

            if (UseObtatoDrive && MainModel.Instance.SelectedMigrationFile != null) {
                // 弥生ドライブからファイルをダウンロード
                var rootId = MainModel.Instance.SelectedMigrationFile.RootId;
                var fileId = MainModel.Instance.SelectedMigrationFile.FileId;

                // The download goes into the temp folder under its own name, e.g. "data.zip"
                // becomes "<temp>\data.zip".
                srcPath = Path.Combine(Path.GetTempPath(), MainModel.Instance.SelectedMigrationFile.FileName);

                logger.Info(MaintenanceCode.Restore, $"弥生ドライブからデータをダウンロードします。（RootID:{rootId} FileID:{fileId}）");

                if (MainModel.Instance.DownloadObtatoDrive(hwnd, rootId, fileId, srcPath, cancelToken, callbackProgress) == false) {
                    // ダウンロード失敗
                    callbackComplete = () => {
                        MessageModel.Instance.ShowWarningMessage(Resources.MSG005);
                    };
                    return false;
                }
                // A cancel during the download is checked only after the download returns.
                if (cancelToken?.IsCancel == true) { throw ExceptionFactory.Create<OperationCanceledException>(); }
            }

            // ZIPファイルの解凍
            logger.Info(MaintenanceCode.Restore, "ZIPファイルの解凍を開始します。");

            // A fresh ReplaceCommand is bound to the chosen folder. HasReplacementItems is read
            // only after ExecuteExpand, because the expand step is what finds any conflicts.
            MainModel.Instance.RestoreReplace = new ReplaceCommand(this.RestoreFolder);
            var cmdRes = MainModel.Instance.RestoreReplace.ExecuteExpand(srcPath, callbackProgress, cancelToken);

            // The downloaded temp file is removed right after expanding, before the result is
            // checked, so it is deleted on failure as well. The user's local archive is never
            // deleted.
            if (UseObtatoDrive && MainModel.Instance.SelectedMigrationFile != null) {
                // ダウンロードファイルを削除
                File.Delete(srcPath);
            }

            if (cmdRes.IsSuccess == false) {
                // 正常に展開できなかった場合
                callbackComplete = () => {
                    MessageModel.Instance.ShowWarningMessage(cmdRes.Message);
                };
                return false;
            }
            if (cancelToken?.IsCancel == true) { throw ExceptionFactory.Create<OperationCanceledException>(); }

            // With no conflicts, the replace runs here straight away. Otherwise it waits for the
            // replacement page's OnNext, after the user has chosen an action for each item.
            if (!MainModel.Instance.RestoreReplace.HasReplacementItems) {
                // 上書きが発生しなかった場合
                logger.Info(MaintenanceCode.Restore, "重複ファイルが存在しないため、復元先へ展開します。");

                var repRes = MainModel.Instance.RestoreReplace.ExecuteReplace(callbackProgress, cancelToken);
                if (!repRes.IsSuccess) {
                    // ファイル移動/リネームに失敗
                    callbackComplete = () => {
                        MessageModel.Instance.ShowWarningMessage(repRes.Message);
                    };
                    return false;
                }
            }

            return true;
        }
    }
}
