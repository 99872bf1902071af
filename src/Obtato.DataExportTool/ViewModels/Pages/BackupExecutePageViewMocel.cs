/*
 * Runs the backup step of a page wizard and shows its folder tree and options. OnExecute opens a
 * modal progress window, runs ExecuteInternal through ProgressWorkerModel, and waits until the
 * worker closes the window. ExecuteInternal builds a ZIP archive and, when the drive option is on,
 * checks the drive, uploads the archive and then deletes it. Any warning is stored as a deferred
 * action and shown only after the window has closed. The NavigateSelectPage flag, set during the
 * run, decides which page the wizard's Next command moves to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Enums;
using Obtato.DataExportTool.Exceptions;
using Obtato.DataExportTool.Interfaces;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Logics;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Properties;
using Obtato.DataExportTool.Views;

namespace Obtato.DataExportTool.ViewModels.Pages {
    internal class BackupExecutePageViewMocel : BasePageViewModel {
        private readonly Page SelectPage;
        private readonly Page CompletePage;

        /// <summary>
        /// Reset at the start of each OnExecute; set to true only when the upload reports
        /// OutOfSpace, so the wizard goes back to the selection page instead of the completion
        /// page.
        /// </summary>
        private bool NavigateSelectPage = false;

        public string ObtatoDriveFolder => Resources.ObtatoDriveFolderName;
        public bool UseObtatoDrive => MainModel.Instance.UseObtatoDrive;
        public string BackupFolder => MainModel.Instance.SelectedBackupFolder;
        public IEnumerable<FolderNode> FolderHierarchy => MainModel.Instance.FolderHierarchy;

        public override Page NextPage {
            get {
                if (this.NavigateSelectPage) {
                    return this.SelectPage;
                }
                return this.CompletePage;
            }
        }

        public DelegateCommand TreeViewCopyCommand { get; }

        public override bool IsShowNextButton => false;
        public override bool IsShowBackButton => true;
        public override bool IsShowExecuteButton => true;
        public override bool IsShowCompleteButton => false;

        public BackupExecutePageViewMocel(MainViewModel viewModel, Page backPage, Page selectPage, Page completePage) : base(viewModel, backPage) {
            this.SelectPage = selectPage;
            this.CompletePage = completePage;
            this.TreeViewCopyCommand = new DelegateCommand(TreeViewCopy);
            this.IsFocusedExecute = true;
        }

        /// <summary>
        /// Re-raises change notifications for the MainModel-backed properties, since they read
        /// shared state and raise no notifications of their own.
        /// </summary>
        public override void Refresh() {
            this.OnPropertyChanged(nameof(UseObtatoDrive));
            this.OnPropertyChanged(nameof(BackupFolder));
            this.OnPropertyChanged(nameof(FolderHierarchy));
        }

        public override bool OnExecute() {
            var logger = new Logger();
            this.NavigateSelectPage = false;
            try {
                // バックアップの実行
                var viewModel = new ProgressViewModel();
                viewModel.SetProgressTitle(Resources.CaptionBackup);

                logger.Info(MaintenanceCode.Backup, "バックアップ処理を開始します。");

                var cancelToken = viewModel.CancelationToken;
                // Cancelling stops the shared worker; ExecuteInternal only checks
                // cancelToken.IsCancel itself just before the upload.
                cancelToken.CallbackHandlers.Add(() => {
                    ProgressWorkerModel.Instance.Cancel();
                    logger.Info(MaintenanceCode.Backup, "ユーザー操作によって処理が中断されました。");
                });
                var window = new ProgressWindow() {
                    Owner = Application.Current.MainWindow,
                    DataContext = viewModel
                };

                // 処理の実行
                var ret = false;
                // Captured by the worker lambda and assigned through the ref parameter, so
                // whichever message action ExecuteInternal picks is visible here after ShowDialog
                // returns.
                Action completeAct = null;
                ProgressWorkerModel.Instance.Run(() => {
                    ret = this.ExecuteInternal(viewModel.SetEnableCancel, viewModel.SetProgressMessage, cancelToken, ref completeAct, logger);
                }, () => {
                    window.Close();
                });

                window.ShowDialog();

                // 処理の終了
                if (ProgressWorkerModel.Instance.LatestException != null) {
                    // An exception caught on the worker is rethrown here on the calling thread, so
                    // the catch blocks below handle it.
                    throw ProgressWorkerModel.Instance.LatestException;
                }

                // 完了処理を呼び出し
                if (completeAct != null) completeAct.Invoke();

                // 正常終了時
                if (ret) {
                    // Navigation reads NextPage, so for OutOfSpace (true with NavigateSelectPage
                    // set) this leads to the selection page, not the completion page.
                    this.ParentViewModel.NextCommand.Execute(null);
                }

                logger.Info(MaintenanceCode.Backup, "バックアップ処理が完了しました。");
                return ret;
            }
            catch (OperationCanceledException) {
                // 何もしない
                return false;
            }
            catch (Exception ex) {
                logger.Error(MaintenanceCode.Backup, "バックアップの実行に失敗しました。", ex);
                return false;
            }
        }

        /// <summary>
        /// バックアップの実行
        /// </summary>
        /// <param name="setEnableCancel">中止可否設定コールバック</param>
        /// <param name="callbackProgress">進捗メッセージ通知用コールバック</param>
        /// <param name="cancelToken">中断要求管理インスタンス</param>
        /// <param name="callbackComplete">バックアップ処理完了時コールバック</param>
        /// <param name="logger">ロガー</param>
        /// <returns>バックアップ処理の実行に成功し続行する場合、true</returns>
        private bool ExecuteInternal(Action<bool> setEnableCancel, Action<string> callbackProgress, CancelationCommand cancelToken, ref Action callbackComplete, Logger logger) {
            // The online check runs only for drive backups; a local-only backup goes straight to
            // archiving.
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

            // ZIPファイルの作成
            var zipRes = MainModel.Instance.CreateArchive(callbackProgress, cancelToken);

            if (!zipRes.IsSuccess) {
                // 正常に作成できなかった場合
                callbackComplete = () => {
                    MessageModel.Instance.ShowWarningMessage(zipRes.Message);
                };
                return false;
            }

            logger.Info(MaintenanceCode.Backup, $"ZIPファイルを作成しました。");
            // Recorded even for drive backups, although that archive file is deleted further down.
            MainModel.Instance.ResultBackupFilePath = zipRes.ZipFilePath;

            // For a local backup the archive stays on disk and the run counts as complete.
            if (!UseObtatoDrive) {
                // 完了
                return true;
            }

            // 弥生ドライブオンライン状態をチェック
            if (callbackProgress != null) callbackProgress.Invoke("弥生ドライブの利用可否を確認中...");
            if (!MainModel.Instance.IsObtatoDriveIsAvailable()) {
                // 弥生ドライブがオフラインの場合は取消す
                File.Delete(zipRes.ZipFilePath);
                callbackComplete = () => {
                    MessageModel.Instance.ShowWarningMessage(Resources.MSG003);
                };
                return false;
            }
            // This is the last point where cancellation is honoured; once cancel is disabled, the
            // upload and cleanup run through.
            if (cancelToken.IsCancel) { File.Delete(zipRes.ZipFilePath); return false; }

            // 弥生ドライブにアップロード
            setEnableCancel.Invoke(false);

            if (callbackProgress != null) callbackProgress.Invoke("弥生ドライブにデータ送信中...");
            var resStatus = MainModel.Instance.UploadObtatoDrive(zipRes.ZipFilePath);

            if (File.Exists(zipRes.ZipFilePath)) {
                File.Delete(zipRes.ZipFilePath);
            }

            // Only Success falls through to the refresh below; OutOfSpace returns true to go on to
            // re-selection, and all other statuses return false.
            switch (resStatus) {
                case Enums.TargetFolderStatus.Success:
                    logger.Info(MaintenanceCode.Backup, $"弥生ドライブへのデータアップロードに成功しました。");
                    // 完了
                    break;
                case Enums.TargetFolderStatus.NotFoundCustomerNo:
                    logger.Warn(MaintenanceCode.Backup, $"弥生ドライブに使用可能なサービス契約ID（お客様番号）が存在しませんでした。。");

                    callbackComplete = () => {
                        MessageModel.Instance.ShowWarningMessage(Resources.MSG001);
                    };
                    return false;
                case Enums.TargetFolderStatus.OutOfSpace:
                    logger.Warn(MaintenanceCode.Backup, $"弥生ドライブの容量が不足しています。");

                    callbackComplete = () => {
                        MessageModel.Instance.ShowWarningMessage(Resources.MSG002);
                    };
                    this.NavigateSelectPage = true;
                    return true;
                default:
                    logger.Error(MaintenanceCode.Backup, $"バックアップの実行に失敗しました。");

                    callbackComplete = () => {
                        MessageModel.Instance.ShowWarningMessage(Resources.MSG006);
                    };
                    return false;
            }

            // 弥生ドライブ上の追加情報の取得
            if (callbackProgress != null) callbackProgress.Invoke("弥生ドライブ上のデータを確認中...");
            // The refresh is marshalled through the application dispatcher, so it runs on the UI
            // thread rather than the worker.
            Application.Current.Dispatcher.Invoke(() => {
                MainModel.Instance.RefreshMigrationFiles();
            });

            return true;
        }

        private void TreeViewCopy() {
            try {
                // Copies the full path of each backup file, one per line; a clipboard failure is
                // only logged and the user sees nothing.
                var str = MainModel.Instance.BackupFiles.Select(d => d.FullName).ToArray();

                System.Windows.Clipboard.SetText(string.Join(Environment.NewLine, str));
            }
            catch (Exception ex) {
                Logger.Default.Error(MaintenanceCode.Backup, "ツリービュー項目のクリップボードコピーに失敗しました。", ex);
            }
        }
    }
}
