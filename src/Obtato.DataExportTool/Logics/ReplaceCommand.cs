/*
 * Restores a ZIP archive into a target folder in two phases that must run in order. ExecuteExpand
 * extracts the archive into a temporary working folder. It then splits the extracted files into
 * those absent from the restore folder and those already present. ExecuteReplace copies both
 * groups into the restore folder with rollback. Both phases report progress text through a
 * callback and honour a shared CancelationCommand. Disposing the instance disposes the working
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Enums;
using Obtato.DataExportTool.Exceptions;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Models;

namespace Obtato.DataExportTool.Logics
{
    /// <summary>
    /// 解凍用データの上書き制御クラス。
    /// </summary>
    internal class ReplaceCommand : IDisposable
    {
        /// <summary>
        /// ワーキングフォルダ。
        /// </summary>
        private WorkingFolder _WorkingFolder = new WorkingFolder();

        /// <summary>
        /// 復元先フォルダ。
        /// </summary>
        private readonly string _RestoreFolder;

        #region プロパティ

        /// <summary>
        /// 復元ファイル一覧セットを取得する。
        /// </summary>
        public RelationalFileInfo[] RestoreFiles { get; private set; }

        /// <summary>
        /// 置換項目一覧セットを取得する。
        /// </summary>
        public ReplacementItem[] ReplacementItems { get; private set; }

        /// <summary>
        /// 置換項目がセットされているか示す値を取得する。
        /// </summary>
        public bool HasReplacementItems
        {
            get
            {
                // Null before the split has run, including after a failed or cancelled expansion.
                // Empty when every extracted file is new to the restore folder.
                return ReplacementItems != null && ReplacementItems.Any();
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        /// <param name="restoreFolder">復元先フォルダ。</param>
        public ReplaceCommand(string restoreFolder)
        {
            // Stored unchecked and used as the target for both the existence check and the copies.
            this._RestoreFolder = restoreFolder;
        }
        #endregion

        #region ZIP解凍
        /// <summary>
        /// ZIPファイルの展開を実行する。
        /// </summary>
        /// <param name="zipFile">ZIPファイルパス。</param>
        /// <param name="callbackProgress">処理状態変更の都度、呼び出されるデリゲートメソッド。</param>
        /// <param name="cancelToken">キャンセルトークン。</param>
        /// <returns>解凍結果。</returns>
        public ZipCommandResult ExecuteExpand(string zipFile, Action<string> callbackProgress, CancelationCommand cancelToken)
        {
            ZipCommand zipCommand = new ZipCommand();
            // Kept in a variable so the same delegate instance can be removed in the finally
            // block; a new lambda there would not match in Remove.
            Action cancelMethodRef = new Action(() => { zipCommand.DoCancel(); });
            try
            {
                // Lets a cancel request reach zipCommand.DoCancel while extraction runs. A null
                // token skips registration.
                cancelToken?.CallbackHandlers.Add(cancelMethodRef);

                // 解凍実行
                ZipCommandResult result = zipCommand.ExpandArchiveFile(zipFile, this._WorkingFolder.TempFolder.FullName, callbackProgress);
                // On failure the file lists are left unset.
                if (!result.IsSuccess)
                {
                    return result;
                }

                // キャンセル要求がない場合は、復元フォルダの存在チェックを開始する 
                if (cancelToken?.IsCancel != true)
                {
                    // Runs only when cancellation was not requested. If it was, RestoreFiles and
                    // ReplacementItems stay null and the extraction result is still returned.
                    CheckSameFile(this._RestoreFolder, this._WorkingFolder.TempFolder.FullName);
                }

                return result;
            }
            finally
            {
                // Unregisters on every path, including exceptions from extraction or the file
                // check.
                cancelToken?.CallbackHandlers.Remove(cancelMethodRef);
            }
        }
        #endregion

        #region 復元上書き
        /// <summary>
        /// 置換えを実行する。
        /// </summary>
        /// <param name="callbackProgress">処理状態変更の都度、呼び出されるデリゲートメソッド。</param>
        /// <param name="cancelToken">キャンセルトークン。</param>
        /// <returns>処理結果。</returns>
        public ZipCommandResult ExecuteReplace(Action<string> callbackProgress, CancelationCommand cancelToken)
        {
            Logger logger = new Logger();
            // Requires a completed, uncancelled ExecuteExpand. Otherwise both arrays are null and
            // this line throws before the try block. For example, 3 new files and 2 existing give
            // a totalCount of 5.
            int totalCount = RestoreFiles.Length + ReplacementItems.Length;
            int currentCount = 0;
            // The counter is shared by both copy passes, so the count shown continues from the
            // first pass into the second.
            Action restoreCompletedCallbackProgress = new Action(() =>
            {
                currentCount++;
                callbackProgress?.Invoke(string.Format("移行用データから復元中： {0} / {1} 件", currentCount, totalCount));
            });
            try
            {
                logger.Info(MaintenanceCode.Restore, "復元先への転写を開始します。（" + _RestoreFolder + "）");
                // Reports 0 / total before any copy starts, for example "0 / 5 件".
                callbackProgress?.Invoke(string.Format("移行用データから復元中： {0} / {1} 件", currentCount, totalCount));

                // New files are wrapped as ReplacementItem with IsOverwrite forced to true, so
                // both groups go through the same copy routine.
                SafeFileCopyCommand.CopyFilesWithRollback(this.RestoreFiles.Select(d => new ReplacementItem(this._RestoreFolder, d) { IsOverwrite = true }), this._RestoreFolder, cancelToken, restoreCompletedCallbackProgress);

                // The items for existing files are passed as they are, so their IsOverwrite
                // setting is not forced here.
                SafeFileCopyCommand.CopyFilesWithRollback(this.ReplacementItems, this._RestoreFolder, cancelToken, restoreCompletedCallbackProgress);

                return ZipCommandResult.Create(true);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown rather than turned into a failed result, so the caller
                // sees it as an exception.
                throw;
            }
            catch (Exception ex)
            {
                logger.Error(MaintenanceCode.Restore, "復元先への転写に失敗しました。", ex);
                // Any other failure is logged and returned as an unsuccessful result carrying the
                // MSG007 resource text.
                return ZipCommandResult.Create(false, Properties.Resources.MSG007);
            }
        }

        /// <summary>
        /// 復元フォルダにあるファイルのうち、解凍元と同じファイルの存在状態を調査して、リストを作成する。
        /// </summary>
        /// <param name="restoreFolder">復元するフォルダ。</param>
        /// <param name="workFolder">解凍したワークフォルダ。</param>
        private void CheckSameFile(string restoreFolder, string workFolder)
        {
            Logger logger = new Logger();
            try
            {
                // workFolderのファイルリストを取得する
                DirectoryInfo workDirInfo = new DirectoryInfo(workFolder);
                IEnumerable<RelationalFileInfo> targetFiles = CommonUtil.GetTargetFiles(workDirInfo).Select(d => new RelationalFileInfo(d, workFolder));

                // Materialised once so the work folder is enumerated a single time and both
                // filters below see the same set.
                RelationalFileInfo[] allFileInfo = targetFiles.ToArray();
                // The two filters use opposite conditions, so each extracted file lands in one
                // list. For example, of 5 files, 3 missing from restoreFolder go here and 2
                // present go to ReplacementItems.
                this.RestoreFiles = allFileInfo.Where(d => !d.IsExistsTarget(restoreFolder)).ToArray();
                this.ReplacementItems = allFileInfo.Where(d => d.IsExistsTarget(restoreFolder)).Select(d => new ReplacementItem(restoreFolder, d)).ToArray();
            }
            catch (Exception ex)
            {
                logger.Error(MaintenanceCode.Restore, "復元先のファイルチェックに失敗しました。", ex);
                // Rethrown after logging, so ExecuteExpand propagates the failure instead of
                // returning a result.
                throw;
            }
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// リソースを解放する。
        /// </summary>
        /// <param name="disposing">マネージオブジェクトの解放要求。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // The working folder is released only on the explicit Dispose path, not when
                    // disposing is false.
                    this._WorkingFolder?.Dispose();
                }

                this.disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
