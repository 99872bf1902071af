/*
 * Creates and extracts ZIP archives with DotNetZip, reporting progress as text through a
 * caller-supplied delegate. Cancellation works by throwing OperationCanceledException from the
 * progress event handlers once DoCancel has set a flag. Each call first disposes any ZipFile still
 * listed in a static list shared by all instances, then registers its own ZipFile there while it
 * works, with temporary data kept in a WorkingFolder. Both operations apply the same archive
 * settings and report their outcome as a ZipCommandResult. Creation rethrows cancellation, while
 * extraction turns every exception, cancellation included, into a failed result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Ionic.Zip;

using Obtato.DataExportTool.Exceptions;
using Obtato.DataExportTool.Interfaces;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Properties;

namespace Obtato.DataExportTool.Logics
{
    /// <summary>
    /// ZIPアーカイブ圧縮の制御処理。
    /// </summary>
    internal class ZipCommand
    {
        /// <summary>
        /// キャンセル中か示す値を取得または設定する。
        /// </summary>
        private bool IsCancel
        {
            get;
            set;
        }

        /// <summary>
        /// キャンセルを要求する。
        /// </summary>
        public void DoCancel()
        {
            // The flag is read only by the progress handlers, so cancellation takes effect at the
            // next progress event. Nothing here resets it, so an instance stays cancelled for
            // later calls.
            this.IsCancel = true;
        }
        #region フィールド
        /// <summary>
        /// 破棄されていないインスタンスのリスト。
        /// </summary>
        private static List<ZipFile> UndisposedZipFiles = new List<ZipFile>();
        #endregion

        #region プロパティ
        /// <summary>
        /// ZIPファイルの作成/展開中のメッセージを通知するデリゲートオブジェクト。
        /// </summary>
        private Action<string> WriteProgress;
        #endregion

        #region ZIP圧縮メソッド
        /// <summary>
        /// デフォルトのZIPアーカイブを作成する。
        /// </summary>
        /// <param name="zipSaveLocation">作成先のフォルダパス。</param>
        /// <param name="backupFolder">Zipファイルのtopになる指定。</param>
        /// <param name="backupFiles">バックアップ対象のファイル一覧。</param>
        /// <param name="writeProgress">進捗内容通知のデリゲートメソッド。</param>
        /// <returns>作成結果。</returns>
        public ZipCommandResult CreateArchiveFile(string zipSaveLocation, string backupFolder, IEnumerable<FileInfo> backupFiles, Action<string> writeProgress)
        {
            // The list is static, so this disposes archives registered by any instance. The
            // finally blocks below normally remove each archive, so this only affects ones that
            // are still listed.
            this.DisposeAll();
            // Both handlers read this field, so the delegate passed to the latest call receives
            // this instance's messages.
            this.WriteProgress = writeProgress;

            string zipname = CommonUtil.ZipFileName;
            string zipPath = Path.Combine(zipSaveLocation, zipname);
            // Trailing separators are trimmed and exactly one is added back, so the prefix cut
            // below removes it too. For example, "C:\b" and "C:\b\" both give "C:\b\", and
            // "C:\b\sub\x.dat" is stored under the archive folder "sub".
            string baseBackupDirectory = backupFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var errors = new List<string>();

            using (var workFolder = new WorkingFolder())
            using (var zip = new ZipFile())
            {
                try
                {
                    UndisposedZipFiles.Add(zip);
                    // DotNetZip's temporary data goes into the per-call working folder. The usings
                    // dispose in reverse order, so that folder outlives the ZipFile.
                    zip.TempFileFolder = workFolder.TempFolder.FullName;

                    this.SetupZipFile(zip);

                    zip.SaveProgress += this.Zip_SaveProgress;
                    foreach (FileInfo file in backupFiles)
                    {
                        // Refresh rereads the file state, so a file removed after the list was
                        // built is caught here. Missing files are collected in errors and skipped
                        // rather than failing the archive.
                        file.Refresh();
                        if (!file.Exists)
                        {
                            errors.Add(file.FullName);
                            continue;
                        }
                        // backupFolder からの相対パスで格納する
                        string dstPath = file.FullName.Substring(baseBackupDirectory.Length);
                        // The second argument is the folder inside the archive. A file directly in
                        // backupFolder gets an empty directory name and lands at the archive root.
                        // Every file must lie under backupFolder, because the prefix is cut by
                        // length alone.
                        zip.AddFile(file.FullName, Path.GetDirectoryName(dstPath));
                    }

                    // Save performs the compression and raises SaveProgress, so progress messages
                    // and cancellation both happen during this call.
                    zip.Save(zipPath);
                    return ZipCommandResult.Create(zipFilePath: zipPath);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation from Zip_SaveProgress escapes here without logging. The
                    // handlers below log the exception and return a failure carrying MSG004.
                    throw;
                }
                catch (OutOfMemoryException ex)
                {
                    Loggers.Logger logger = new Loggers.Logger();
                    logger.Error(Loggers.MaintenanceCode.ZipCommand, "ZIPファイルの作成に失敗しました。", ex);
                    return ZipCommandResult.Create(false, Resources.MSG004);
                }
                catch (Exception ex)
                {
                    Loggers.Logger logger = new Loggers.Logger();
                    logger.Error(Loggers.MaintenanceCode.ZipCommand, "ZIPファイルの作成に失敗しました。", ex);
                    return ZipCommandResult.Create(false, Resources.MSG004);
                }
                finally
                {
                    // Unsubscribing and unregistering in finally keeps the handler and the static
                    // list in step after success, failure and cancellation. The usings then
                    // dispose the archive and the working folder.
                    zip.SaveProgress -= this.Zip_SaveProgress;
                    UndisposedZipFiles.Remove(zip);
                }
            }
        }
        #endregion

        #region ZIP解凍メソッド
        /// <summary>
        /// ZIPファイルを解凍する。
        /// </summary>
        /// <param name="zipFilePath">解凍するZIPファイルのパス。</param>
        /// <param name="extractFolder">解凍先のフォルダパス。</param>
        /// <param name="writeProgress">進捗内容通知のデリゲートメソッド。</param>
        /// <returns>解凍結果。</returns>
        public ZipCommandResult ExpandArchiveFile(string zipFilePath, string extractFolder, Action<string> writeProgress)
        {
            // A missing file is checked before ZipFile.Read, so it is reported as a failed result
            // rather than as an exception.
            this.DisposeAll();
            this.WriteProgress = writeProgress;

            // 引数.ZIPファイルが存在しない場合は失敗とする
            if (!File.Exists(zipFilePath))
            {
                Loggers.Logger logger = new Loggers.Logger();
                logger.Error(Loggers.MaintenanceCode.ZipCommand, $"指定したZIPファイルが存在しません。（{zipFilePath}）");
                return ZipCommandResult.Create(false, "指定したZIPファイルが存在しません。");
            }

            using (var workFolder = new WorkingFolder())
            using (ZipFile zip = ZipFile.Read(zipFilePath))
            {
                try
                {
                    UndisposedZipFiles.Add(zip);
                    zip.TempFileFolder = workFolder.TempFolder.FullName;
                    this.SetupZipFile(zip);
                    zip.ExtractProgress += this.Zip_ExtractProgress;

                    // OverwriteSilently replaces existing files in extractFolder without asking.
                    // ExtractAll raises the ExtractProgress events through which cancellation
                    // arrives.
                    zip.ExtractAll(extractFolder, ExtractExistingFileAction.OverwriteSilently);

                    return ZipCommandResult.Create(true);
                }
                catch (Exception ex)
                {
                    // This catch takes every exception, so a cancellation thrown from
                    // Zip_ExtractProgress ends as a failed result with the generic message, not as
                    // an exception.
                    Loggers.Logger logger = new Loggers.Logger();
                    logger.Error(Loggers.MaintenanceCode.ZipCommand, "ZIPファイルの解凍に失敗しました。", ex);
                    return ZipCommandResult.Create(false, "ZIPファイルの解凍に失敗しました。");
                }
                finally
                {
                    zip.ExtractProgress -= this.Zip_ExtractProgress;
                    UndisposedZipFiles.Remove(zip);
                }
            }
        }
        #endregion

        /// <summary>
        /// ZIPファイルを設定する。
        /// </summary>
        /// <param name="zip">設定を適用するZIPファイル。</param>
        private void SetupZipFile(ZipFile zip)
        {
            // Zip64 is used only when sizes or entry counts require it. Entry names always use
            // UTF-8 as the alternate encoding, and -1 for ParallelDeflateThreshold turns parallel
            // deflate off.
            zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
            zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Default;
            zip.AlternateEncoding = Encoding.UTF8;
            zip.AlternateEncodingUsage = ZipOption.Always;
            zip.ParallelDeflateThreshold = -1; // マルチスレッド圧縮を無効にする
        }

        /// <summary>
        /// ZIP解凍処理の進捗時の処理。
        /// </summary>
        /// <param name="sender">イベント送出元のオブジェクト。</param>
        /// <param name="e">追加情報を格納するためのイベントデータ。</param>
        private void Zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // キャンセル要求がある場合は処理を中断する
            if (this.IsCancel)
            {
                // Throwing inside the event handler stops ExtractAll, and the exception travels
                // out through it to ExpandArchiveFile.
                throw ExceptionFactory.Create<OperationCanceledException>();
            }

            // Only the start and end of ExtractAll produce messages. Other extraction events get
            // only the cancellation check.
            if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractAll)
            {
                this.WriteProgress?.Invoke("復元を開始しました...");
            }
            else if (e.EventType == ZipProgressEventType.Extracting_AfterExtractAll)
            {
                this.WriteProgress?.Invoke("復元が完了しました。");
            }
        }

        /// <summary>
        /// ZIP作成時の進捗状況を通知するイベントハンドラ。
        /// </summary>
        /// <param name="sender">イベント送出元のオブジェクト。</param>
        /// <param name="e">追加情報を格納するためのイベントデータ。</param>
        private void Zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // キャンセル要求がある場合は処理を中断する
            if (this.IsCancel)
            {
                throw ExceptionFactory.Create<OperationCanceledException>();
            }

            if (e.EventType == ZipProgressEventType.Saving_Started)
            {
                // 圧縮変換を開始
                this.WriteProgress?.Invoke("データ作成を開始しました...");
            }
            else if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                // 多数の部品を圧縮した場合に、%で表現
                if (e.EntriesSaved > 0 && e.EntriesTotal > 0)
                {
                    // Shows the percentage of entries written, not bytes, with no decimals. For
                    // example, 3 of 12 entries shows 25 %. The guard above skips the message when
                    // EntriesTotal is 0.
                    this.WriteProgress?.Invoke($"データ作成中: {e.EntriesSaved * 100.0 / e.EntriesTotal:N0} ％");
                }
            }
            else if (e.EventType == ZipProgressEventType.Saving_Completed)
            {
                this.WriteProgress?.Invoke("データ作成が完了しました。");
            }
        }

        /// <summary>
        /// 破棄されていないインスタンスをすべて破棄する。
        /// </summary>
        private void DisposeAll()
        {
            // Runs at the start of every create or extract call, before the new archive is
            // registered.
            foreach (ZipFile file in UndisposedZipFiles)
            {
                file.Dispose();
            }

            UndisposedZipFiles.Clear();
        }
    }
}
