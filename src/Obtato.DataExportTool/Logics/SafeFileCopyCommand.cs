/*
 * Copies a batch of ReplacementItem files so that either all of them land or the destination is
 * put back. A named mutex, derived from the destination folder, makes batches writing to the same
 * folder wait for each other. Inside the lock, each existing target that will be overwritten is
 * first backed up to a per-run temp folder, and then the item's own Execute performs the copy. If
 * anything throws, cancellation included, new files are deleted, backed-up files are restored,
 * created directories are removed deepest first when empty, and the exception is rethrown. File
 * system calls go through DoWithRetry, and the cleanup helpers swallow their own errors so
 * rollback can keep going.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Exceptions;
using Obtato.DataExportTool.Loggers;
using Obtato.DataExportTool.Models;

namespace Obtato.DataExportTool.Logics
{
    /// <summary>
    /// 安全にディレクトリにファイルを複製する操作を定義する。
    /// </summary>
    internal static class SafeFileCopyCommand
    {
        /// <summary>
        /// ロックタイムアウトのタイムアウト値。
        /// </summary>
        private const int MutexTimeoutMs = 60000;

        /// <summary>
        /// コピー時のI/O例外に対する再試行回数。
        /// </summary>
        private const int RetryCount = 5;

        /// <summary>
        /// 再試行間隔の基準値。
        /// </summary>
        private const int BaseRetryDelayMs = 200;

        /// <summary>
        /// ロールバック処理に対応した複数ファイルコピー処理。
        /// </summary>
        /// <param name="srcFiles">コピー対象の項目。</param>
        /// <param name="dstDir">コピー先フォルダ。</param>
        /// <param name="cancelToken">キャンセルトークン。</param>
        /// <param name="callbackProgress">1ファイルのコピー完了ごとに呼び出されるデリゲートメソッド。</param>
        internal static void CopyFilesWithRollback(
            IEnumerable<ReplacementItem> srcFiles,
            string dstDir,
            CancelationCommand cancelToken,
            Action callbackProgress)
        {
            if (srcFiles == null)
            {
                throw new ArgumentNullException(nameof(srcFiles));
            }
            if (string.IsNullOrEmpty(dstDir))
            {
                throw new ArgumentNullException(nameof(dstDir));
            }

            // 区切りの違い（C:\dst と C:\dst\）などを正規化
            var normalizedDstDir = NormalizePath(dstDir);
            // The destination root is created before locking and already exists when files are
            // processed, so it is not added to the directories that rollback removes.
            Directory.CreateDirectory(normalizedDstDir);

            // コピー先フォルダパスで（正規化済みのパスであるか判定し）ロック判定の待ち合わせを同期
            var mutexName = BuildMutexNameFor(normalizedDstDir);

            // The name is built from the normalized path, so "C:\dst" and "C:\dst\" map to the
            // same mutex. Passing false for initial ownership means ownership comes only from
            // WaitOne.
            using (var mutex = new Mutex(false, mutexName))
            {
                bool lockTaken = false;
                try
                {
                    try
                    {
                        // WaitOne waits up to 60000 ms. On timeout, TimeoutException is thrown
                        // before any file is touched, and lockTaken stays false so the finally
                        // does not release a mutex this thread does not own.
                        lockTaken = mutex.WaitOne(MutexTimeoutMs);
                        if (!lockTaken)
                        {
                            throw new TimeoutException("コピー先ロックの取得に失敗しました（タイムアウト）。mutex=" + mutexName);
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // 前プロセスが放棄していても、こっちが占有できればOK
                        lockTaken = true;
                    }

                    // When WaitOne throws AbandonedMutexException, the calling thread has still
                    // acquired the mutex. That is why the handler above sets lockTaken and the
                    // copy goes ahead.
                    CopyFilesWithRollbackCore(srcFiles, cancelToken, callbackProgress);
                }
                finally
                {
                    if (lockTaken)
                    {
                        // The release runs whether the copy finished or rolled back and rethrew,
                        // so a failed batch still frees the folder for the next one.
                        mutex.ReleaseMutex();
                    }
                }
            }
        }

        private static void CopyFilesWithRollbackCore(
            IEnumerable<ReplacementItem> srcFiles,
            CancelationCommand cancelToken,
            Action callbackProgress)
        {
            // An empty batch returns before the temp backup folder is created.
            if (srcFiles == null || !srcFiles.Any())
            {
                return;
            }

            var copiedDstFiles = new List<string>(); // 新規ファイル（ロールバック時に削除）
            var createdDirs = new List<string>();    // 作成するディレクトリ（ロールバック時に削除）
            // Maps each overwritten destination path to its backup copy under tempRoot. Its keys
            // also mark the files that rollback restores instead of deleting.
            var backupFilePathPair = new Dictionary<string, string>();

            // A new GUID per call keeps concurrent or earlier runs from sharing a backup folder.
            // The "N" format gives 32 hex digits without hyphens.
            var tempRoot = Path.Combine(Path.GetTempPath(), "CopyRollback_" + Guid.NewGuid().ToString("N"));

            try
            {
                Directory.CreateDirectory(tempRoot);

                Logger.Default.Debug("バックアップフォルダ：" + tempRoot);

                foreach (var file in srcFiles)
                {
                    // Cancellation is checked before each file, and the thrown
                    // OperationCanceledException goes through the same rollback as any other
                    // failure.
                    if (cancelToken?.IsCancel == true)
                    {
                        throw ExceptionFactory.Create<OperationCanceledException>();
                    }

                    string dstFile = file.DestinationFilePath;
                    string dstDirForFile = Path.GetDirectoryName(dstFile);

                    // コピー先ディレクトリが無い場合は作成する
                    if (!Directory.Exists(dstDirForFile))
                    {
                        DoWithRetry(() => Directory.CreateDirectory(dstDirForFile), null);
                        // Only directories that did not exist are recorded, so rollback never
                        // removes a folder that was there before the batch.
                        createdDirs.Add(dstDirForFile);
                    }

                    // 上書きファイルだけバックアップ
                    if (File.Exists(dstFile) && file.IsOverwrite)
                    {
                        // A backup is taken only when the target exists and IsOverwrite is set. It
                        // keeps the item's relative path under tempRoot, so files with the same
                        // name in different folders do not collide. For example, "sub\a.dat" is
                        // backed up to tempRoot\sub\a.dat.
                        var backupFile = Path.Combine(tempRoot, file.RelationalFilePath);
                        var backupDir = Path.GetDirectoryName(backupFile);

                        DoWithRetry(() => Directory.CreateDirectory(backupDir), null);
                        DoWithRetry(() => CopyExclusive(dstFile, backupFile), null);

                        // Keyed by destination path, so there is one backup per destination, taken
                        // before this item overwrites it.
                        backupFilePathPair[dstFile] = backupFile;
                    }

                    Logger.Default.Debug($"({file.SourceFilePath}) → ({dstFile})");

                    // FileInfo に設定した先にコピーするだけ
                    DoWithRetry(() => file.Execute(), cancelToken);

                    // 新しいファイル名が設定されている場合はそちらを採用する
                    if (!string.IsNullOrEmpty(file.NewFileName))
                    {
                        // When the item has a new file name, the path from NewFileInfo is recorded
                        // for rollback instead of the original destination path.
                        dstFile = file.NewFileInfo.FullName;
                    }

                    // ロールバック時に消すファイルとして記録（既存を上書きした場合は消さない）
                    if (!backupFilePathPair.ContainsKey(dstFile) && !file.IsSkip)
                    {
                        // A file is queued for deletion only if no backup is keyed by its path and
                        // the item was not skipped. Overwritten files are restored from their
                        // backups instead of being deleted.
                        copiedDstFiles.Add(dstFile);
                    }

                    // 実行結果を伝達する
                    callbackProgress?.Invoke();
                }

                // 完走したので後始末
                SafeDeleteDirectory(tempRoot);
            }
            catch
            {
                // ロールバック処理
                bool restoreFailed = false;
                // Rollback order is: delete new files, then restore backups, then remove
                // directories, so directories emptied of new files can be removed at the end.
                try
                {
                    // 新規ファイルを削除する
                    foreach (var newFile in copiedDstFiles)
                    {
                        SafeDeleteFile(newFile);
                    }

                    // 上書きしたファイルをバックアップから戻す（戻せないファイルがあっても残りは戻す）
                    foreach (var kv in backupFilePathPair)
                    {
                        var orig = kv.Key;
                        var backup = kv.Value;
                        // Each restore is tried on its own, and a failure only sets restoreFailed,
                        // so the remaining files are still restored. CopyExclusive deletes the
                        // current file before writing the backup over it.
                        try { DoWithRetry(() => CopyExclusive(backup, orig), null); }
                        catch { restoreFailed = true; }
                    }

                    // 深いパスから
                    createdDirs.Sort((a, b) => b.Length.CompareTo(a.Length));
                    // Sorting by descending length handles deeper paths before their parents, for
                    // example C:\d\a\b before C:\d\a. A parent that becomes empty once its child
                    // is removed can then be deleted too.
                    foreach (var dir in createdDirs)
                    {
                        SafeDeleteEmptyDirectory(dir);
                    }
                }
                finally
                {
                    // 戻せなかったファイルがある場合は、そのバックアップを残す
                    if (!restoreFailed)
                    {
                        // If any restore failed, tempRoot is left on disk. The backups of files
                        // that were not restored stay at the folder path logged at the start.
                        SafeDeleteDirectory(tempRoot);
                    }
                }
                // The original exception, not anything from cleanup, is rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// 単一ファイルのコピー処理。上書きする場合ファイル削除する。
        /// </summary>
        /// <param name="src">コピー元ファイル。</param>
        /// <param name="dst">コピー先ファイル。</param>
        private static void CopyExclusive(string src, string dst)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));
            if (dst == null) throw new ArgumentNullException(nameof(dst));

            // Only trailing separators are trimmed for the comparison. The streams below open the
            // paths exactly as passed in.
            string normalizedSrc = NormalizePath(src);
            string normalizedDst = NormalizePath(dst);

            // 同一判定は bool でシンプルに
            if (normalizedSrc.Equals(normalizedDst, StringComparison.OrdinalIgnoreCase))
            {
                // Identical paths, compared ignoring case, return without touching the file.
                return;
            }

            if (File.Exists(normalizedDst))
            {
                // The existing target is removed first through SafeDeleteFile, which clears
                // attributes such as ReadOnly. If that delete fails silently, the output stream
                // below fails instead, and DoWithRetry sees that exception.
                SafeDeleteFile(normalizedDst);
            }

            // The source is opened with sharing for readers only, and the target with no sharing,
            // so no other handle can write the source or open the target during the copy.
            using (var fs = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var outfs = new FileStream(dst, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buf = new byte[81920];
                int len;
                // The loop ends when Read returns 0 at the end of the source. Only len bytes of
                // each chunk are written, because the last chunk is usually shorter than the
                // buffer.
                while ((len = fs.Read(buf, 0, buf.Length)) > 0)
                {
                    outfs.Write(buf, 0, len);
                }
            }
        }

        /// <summary>
        /// Runs the action until it succeeds, retrying only on IOException and
        /// UnauthorizedAccessException. The cancel token, when given, is checked before every
        /// attempt. With RetryCount 5 there are up to six attempts, with waits of 200, 400, 800,
        /// 1600 and 3200 ms between them (about 6.2 s in total) before the sixth failure is
        /// rethrown. Any other exception type propagates on the first failure.
        /// </summary>
        private static void DoWithRetry(Action action, CancelationCommand cancelToken)
        {
            int attempt = 0;
            while (true)
            {
                // キャンセル要求がある場合は、OperationCanceledExceptionをスローする
                if (cancelToken?.IsCancel == true)
                {
                    throw ExceptionFactory.Create<OperationCanceledException>();
                }

                try { action(); break; }
                catch (IOException)
                {
                    attempt++;
                    // attempt counts failures. The sixth failure makes it 6, which is greater than
                    // RetryCount, so that failure is rethrown.
                    if (attempt > RetryCount) throw;
                    // NOTE: 指数的待ち時間を入れてるのは、ビジーループにならないようにしたかった
                    Thread.Sleep(BaseRetryDelayMs * (int)Math.Pow(2, attempt - 1));
                }
                catch (UnauthorizedAccessException)
                {
                    attempt++;
                    // Same backoff as for IOException. Both exception types share one attempt
                    // counter, so mixed failures count toward the same limit.
                    if (attempt > RetryCount) throw;
                    // NOTE: 指数的待ち時間を入れてるのは、ビジーループにならないようにしたかった
                    Thread.Sleep(BaseRetryDelayMs * (int)Math.Pow(2, attempt - 1));
                }
            }
        }

        /// <summary>
        /// Removes every trailing separator and nothing else, with no change of case and no
        /// resolution of relative segments. For example, "C:\dst\\" becomes "C:\dst".
        /// </summary>
        private static string NormalizePath(string path)
        {
            // 末尾のDirectorySeparatorを削るだけ
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        #region 安全なファイル削除

        /// <summary>
        /// Attributes are reset before deleting, and every exception is swallowed, so callers
        /// cannot tell whether the file is gone.
        /// </summary>
        private static void SafeDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch
            {
                /* 安全重視なので無視 */
            }
        }

        private static void SafeDeleteEmptyDirectory(string path)
        {
            try
            {
                // The non-recursive delete runs only when the folder has no files or subfolders,
                // so a folder holding anything else is left in place.
                if (Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length == 0)
                {
                    Directory.Delete(path, false);
                }
            }
            catch { /* ignore */ }
        }

        private static void SafeDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // ReadOnly属性付きでも削除できるように
                    foreach (var f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                    {
                        // Attributes are reset file by file with errors ignored, so one failing
                        // file does not stop the others. A failure of the recursive delete below
                        // is also swallowed.
                        try { File.SetAttributes(f, FileAttributes.Normal); } catch { }
                    }
                    Directory.Delete(path, true);
                }
            }
            catch { /* ignore */ }
        }
        #endregion

        /// <summary>
        /// Mutexの名を書込先パスにもとづいて作成する。
        /// </summary>
        /// <param name="dstPath">書込先</param>
        private static string BuildMutexNameFor(string dstPath)
        {
            // 正規化済みパスの SHA256 先頭16桁hex
            var keyHash = Sha256Hex(dstPath).Substring(0, 16);
            // Uses the first 16 hex characters (8 bytes) of the path's SHA-256, so the name stays
            // short and contains none of the path's backslashes. The Global\ prefix places the
            // mutex in the machine-wide namespace shared by all sessions.
            return @"Global\SafeCopy_" + keyHash;
        }

        private static string Sha256Hex(string s)
        {
            // パスに不正文字があったとしても対応できるように
            using (var sha = SHA256.Create())
            {
                // Hashing the UTF-8 bytes gives every process the same name for the same path
                // string.
                var bytes = Encoding.UTF8.GetBytes(s);         // パスはUTF8
                var hash = sha.ComputeHash(bytes);
                var sb = new StringBuilder(hash.Length * 2);
                // Each byte becomes two lowercase hex digits, so the 32-byte hash becomes a
                // 64-character string.
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
