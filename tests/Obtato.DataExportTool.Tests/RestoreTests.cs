/*
 * Tests of restoring from a backup zip through ReplaceCommand. ExecuteExpand unpacks a zip made by
 * TestData.CreateBackup and lists as ReplacementItems the files that already exist in the restore
 * folder. ExecuteReplace then copies each file, either overwriting, skipping or renaming it
 * according to its item's choice. Cancelling partway through throws OperationCanceledException and
 * rolls back the files already restored. A file that cannot be put back is kept in a CopyRollback_
 * folder under the temp folder. A zip that does not exist gives a failed result with a message
 * rather than an exception.
 */
using System;
using System.IO;
using System.Linq;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Logics;
using Obtato.DataExportTool.Models;
using Xunit;

namespace Obtato.DataExportTool.Tests
{
    /// <summary>
    /// 移行用データからの復元
    /// </summary>
    public class RestoreTests
    {
        [Fact]
        public void LocalRestore_WithoutConflicts_CopiesEveryFileByteForByte()
        {
            using (var source = new WorkingFolder())
            using (var save = new WorkingFolder())
            using (var restore = new WorkingFolder())
            {
                // The non-ASCII content checks that the files are restored byte for byte, with no
                // change of encoding.
                string a = TestData.WriteFile(source.TempFolder.FullName, Path.Combine("data", "a.txt"), "あいう");
                string b = TestData.WriteFile(source.TempFolder.FullName, Path.Combine("data", "sub", "b.bin"), "b");
                string zip = TestData.CreateBackup(source.TempFolder.FullName, save.TempFolder.FullName);
                var cancelToken = new CancelationCommand();
                MainModel.Instance.RestoreReplace = new ReplaceCommand(restore.TempFolder.FullName);

                Assert.True(MainModel.Instance.RestoreReplace.ExecuteExpand(zip, null, cancelToken).IsSuccess);
                // The restore folder starts empty, so nothing conflicts.
                Assert.False(MainModel.Instance.RestoreReplace.HasReplacementItems);
                Assert.True(MainModel.Instance.RestoreReplace.ExecuteReplace(null, cancelToken).IsSuccess);

                Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(restore.TempFolder.FullName, "data", "a.txt")));
                Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(restore.TempFolder.FullName, "data", "sub", "b.bin")));
            }
        }

        [Fact]
        public void RestoreWithConflicts_OverwritesSkipsAndRenamesAsChosen()
        {
            using (var source = new WorkingFolder())
            using (var save = new WorkingFolder())
            using (var restore = new WorkingFolder())
            {
                string restoreFolder = restore.TempFolder.FullName;
                // The backup holds four files. At 1003 the restore folder gets three of the same
                // names plus "rename (2).txt", which is not in the backup.
                foreach (var name in new[] { "over.txt", "skip.txt", "rename.txt", "new.txt" })
                {
                    TestData.WriteFile(source.TempFolder.FullName, Path.Combine("data", name), "backup " + name);
                }
                string zip = TestData.CreateBackup(source.TempFolder.FullName, save.TempFolder.FullName);
                foreach (var name in new[] { "over.txt", "skip.txt", "rename.txt", "rename (2).txt" })
                {
                    TestData.WriteFile(restoreFolder, Path.Combine("data", name), "mine " + name);
                }
                var cancelToken = new CancelationCommand();
                MainModel.Instance.RestoreReplace = new ReplaceCommand(restoreFolder);
                Assert.True(MainModel.Instance.RestoreReplace.ExecuteExpand(zip, null, cancelToken).IsSuccess);
                var items = MainModel.Instance.RestoreReplace.ReplacementItems;
                // Only the three names that are both in the backup and in the restore folder
                // conflict. "new.txt" is only in the backup and "rename (2).txt" is only in the
                // restore folder, so neither is listed. The names are sorted so that the order of
                // the items does not matter.
                Assert.Equal(new[] { "over.txt", "rename.txt", "skip.txt" }, items.Select(d => d.FileName).OrderBy(d => d));

                // 画面と同じく「すべて上書き」の後で個別に選び直す
                foreach (var item in items)
                {
                    item.SetIsOverwrite();
                }
                // A later choice replaces the overwrite chosen at 1016 for this item only.
                items.Single(d => d.FileName == "skip.txt").IsSkip = true;
                items.Single(d => d.FileName == "rename.txt").IsRename = true;
                Assert.True(MainModel.Instance.RestoreReplace.ExecuteReplace(null, cancelToken).IsSuccess);

                string folder = Path.Combine(restoreFolder, "data");
                Assert.Equal("backup over.txt", File.ReadAllText(Path.Combine(folder, "over.txt")));
                // The skipped file keeps the content that was already there.
                Assert.Equal("mine skip.txt", File.ReadAllText(Path.Combine(folder, "skip.txt")));
                Assert.Equal("mine rename.txt", File.ReadAllText(Path.Combine(folder, "rename.txt")));
                Assert.Equal("mine rename (2).txt", File.ReadAllText(Path.Combine(folder, "rename (2).txt")));
                // The renamed file keeps the original at "rename.txt". Because "rename (2).txt" is
                // already taken, the copy from the backup goes to "rename (3).txt".
                Assert.Equal("backup rename.txt", File.ReadAllText(Path.Combine(folder, "rename (3).txt")));
                // The file with no conflict is copied as it is.
                Assert.Equal("backup new.txt", File.ReadAllText(Path.Combine(folder, "new.txt")));

                // 名前を変えて復元した結果の一覧
                var renamed = items.Single(d => d.IsRename);
                // The renamed item reports the name it was given and the full path it was written
                // to.
                Assert.Equal("rename (3).txt", renamed.NewFileName);
                Assert.Equal(Path.Combine(folder, "rename (3).txt"), renamed.NewFileInfo.FullName);
            }
        }

        [Fact]
        public void RestoreWithConflicts_CancelledPartWay_RollsBackOverwrittenFiles()
        {
            // With every file set to overwrite, the rollback must put back the first file that was
            // overwritten.
            CancelAfterFirstConflictAndAssertOwnFilesKept(item => item.SetIsOverwrite());
        }

        [Fact]
        public void RestoreWithConflicts_CancelledPartWay_KeepsFilesChosenToSkip()
        {
            // With every file set to skip, nothing may change.
            CancelAfterFirstConflictAndAssertOwnFilesKept(item => item.SetIsSkip());
        }

        [Fact]
        public void RestoreWithConflicts_RollbackThatCannotRestoreOneFile_RestoresTheOthersAndKeepsItsBackup()
        {
            using (var source = new WorkingFolder())
            using (var save = new WorkingFolder())
            using (var restore = new WorkingFolder())
            {
                // All three files exist both in the backup and in the restore folder, so all three
                // conflict.
                foreach (var name in new[] { "a.txt", "b.txt", "c.txt" })
                {
                    TestData.WriteFile(source.TempFolder.FullName, Path.Combine("data", name), "backup " + name);
                    TestData.WriteFile(restore.TempFolder.FullName, Path.Combine("data", name), "mine " + name);
                }
                string zip = TestData.CreateBackup(source.TempFolder.FullName, save.TempFolder.FullName);
                var cancelToken = new CancelationCommand();
                // The command is kept in a local variable and also assigned to
                // MainModel.Instance.RestoreReplace.
                var replace = MainModel.Instance.RestoreReplace = new ReplaceCommand(restore.TempFolder.FullName);
                Assert.True(replace.ExecuteExpand(zip, null, cancelToken).IsSuccess);
                var items = replace.ReplacementItems;
                foreach (var item in items)
                {
                    item.SetIsOverwrite();
                }

                // 2件目の復元後、1件目の復元先をフォルダに変えて書き戻せなくしてから［キャンセル］を押す
                Assert.Throws<OperationCanceledException>(() => replace.ExecuteReplace(message =>
                {
                    // The surrounding spaces make this match only the counter "2 / 3", and not,
                    // for example, "12 / 30".
                    if (message.Contains(" 2 / 3 "))
                    {
                        // Putting a folder where the first file was means the saved copy of that
                        // file cannot be written back during the rollback.
                        File.Delete(items[0].DestinationFilePath);
                        Directory.CreateDirectory(items[0].DestinationFilePath);
                        cancelToken.DoCancel();
                    }
                }, cancelToken));

                // The second file is rolled back to its own content even though the first one
                // could not be.
                Assert.Equal("mine " + items[1].FileName, File.ReadAllText(items[1].DestinationFilePath));
                // Several CopyRollback_ folders may be in the temp folder, so the one holding the
                // first item's relative path is picked, and it must be the only one.
                string backupFolder = Directory.GetDirectories(Path.GetTempPath(), "CopyRollback_*")
                    .Single(d => File.Exists(Path.Combine(d, items[0].RelationalFilePath)));
                // The copy that could not be put back is kept there with its original content.
                Assert.Equal("mine " + items[0].FileName, File.ReadAllText(Path.Combine(backupFolder, items[0].RelationalFilePath)));
                // The test deletes the folder itself, because the rollback leaves it behind.
                Directory.Delete(backupFolder, true);
            }
        }

        [Fact]
        public void Restore_FromMissingZip_FailsWithoutException()
        {
            using (var restore = new WorkingFolder())
            using (var replace = new ReplaceCommand(restore.TempFolder.FullName))
            {
                var result = replace.ExecuteExpand(Path.Combine(restore.TempFolder.FullName, "none.zip"), null, new CancelationCommand());

                // A missing zip gives a failed result with this message instead of throwing.
                Assert.False(result.IsSuccess);
                Assert.Equal("指定したZIPファイルが存在しません。", result.Message);
            }
        }

        /// <summary>
        /// data\a.txt と data\b.txt のバックアップを、同じファイルがある復元先に展開してすべてに同じ扱いを選び、
        /// 1件目の復元後に［キャンセル］を押して2件目を失敗させ、復元先のファイルが元のままであることを確認する
        /// </summary>
        private static void CancelAfterFirstConflictAndAssertOwnFilesKept(Action<ReplacementItem> choose)
        {
            using (var source = new WorkingFolder())
            using (var save = new WorkingFolder())
            using (var restore = new WorkingFolder())
            {
                foreach (var name in new[] { "a.txt", "b.txt" })
                {
                    TestData.WriteFile(source.TempFolder.FullName, Path.Combine("data", name), "backup " + name);
                    TestData.WriteFile(restore.TempFolder.FullName, Path.Combine("data", name), "mine " + name);
                }
                string zip = TestData.CreateBackup(source.TempFolder.FullName, save.TempFolder.FullName);
                var cancelToken = new CancelationCommand();
                var replace = MainModel.Instance.RestoreReplace = new ReplaceCommand(restore.TempFolder.FullName);
                Assert.True(replace.ExecuteExpand(zip, null, cancelToken).IsSuccess);
                // Both files in the backup already exist in the restore folder, so both are
                // listed.
                Assert.Equal(2, replace.ReplacementItems.Length);
                foreach (var item in replace.ReplacementItems)
                {
                    choose(item);
                }

                // The progress callback cancels once the first file has been restored, so the run
                // stops before or at the second file.
                Assert.Throws<OperationCanceledException>(() => replace.ExecuteReplace(message => CancelAfterFirstFile(message, cancelToken), cancelToken));

                Assert.Equal("mine a.txt", File.ReadAllText(Path.Combine(restore.TempFolder.FullName, "data", "a.txt")));
                Assert.Equal("mine b.txt", File.ReadAllText(Path.Combine(restore.TempFolder.FullName, "data", "b.txt")));
            }
        }

        /// <summary>
        /// 1件目の復元完了の通知でキャンセルする
        /// </summary>
        private static void CancelAfterFirstFile(string message, CancelationCommand cancelToken)
        {
            // The counter " 1 / 2 " appears once the first of the two files has been restored.
            if (message.Contains(" 1 / 2 "))
            {
                cancelToken.DoCancel();
            }
        }
    }
}
