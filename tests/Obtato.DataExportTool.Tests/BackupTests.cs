/*
 * Tests of backing up to a local folder through the shared MainModel.Instance. Each test writes
 * files into a temporary target folder with TestData, marks which subfolders to back up, turns
 * UseObtatoDrive off and sets SelectedBackupFolder, then calls CreateArchive with a
 * CancelationCommand. Because MainModel.Instance is one object for the whole process, each test
 * sets every property it relies on before the call instead of trusting an earlier test. The tests
 * check which entries the zip holds, the folder tree shown afterwards, that a cancelled run leaves
 * no zip, and that a save folder that does not exist gives a failed result rather than an
 * exception.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Properties;
using Xunit;

namespace Obtato.DataExportTool.Tests
{
    /// <summary>
    /// このPCへのバックアップ
    /// </summary>
    public class BackupTests
    {
        [Fact]
        public void LocalBackup_ZipsSelectedSubFoldersUnderTheirRelativePaths()
        {
            using (var target = new WorkingFolder())
            using (var save = new WorkingFolder())
            {
                // Files are written under two subfolders, but only one of them is selected at 735,
                // so the file in the other must not reach the zip.
                string root = target.TempFolder.FullName;
                TestData.WriteFile(root, Path.Combine("弥生会計", "a.txt"), "a");
                TestData.WriteFile(root, Path.Combine("弥生会計", "sub", "b.txt"), "b");
                TestData.WriteFile(root, Path.Combine("その他", "c.txt"), "c");
                TestData.SelectBackupFolders(root, "弥生会計");
                MainModel.Instance.UseObtatoDrive = false;
                MainModel.Instance.SelectedBackupFolder = save.TempFolder.FullName;

                // A null progress callback is passed; the test only needs the returned result.
                var result = MainModel.Instance.CreateArchive(null, new CancelationCommand());

                Assert.True(result.IsSuccess);
                // With the drive turned off, the zip is written directly into
                // SelectedBackupFolder.
                Assert.Equal(save.TempFolder.FullName, Path.GetDirectoryName(result.ZipFilePath));
                using (var zip = ZipFile.Read(result.ZipFilePath))
                {
                    // Entry names are relative to the target folder, so they start with the
                    // selected subfolder's name and use forward slashes, and the nested file keeps
                    // its "sub" level. Directory entries are filtered out so that only file names
                    // are compared, and both sides are sorted so that entry order does not matter.
                    Assert.Equal(new[] { "弥生会計/a.txt", "弥生会計/sub/b.txt" }, zip.Entries.Where(d => !d.IsDirectory).Select(d => d.FileName).OrderBy(d => d));
                }

                // 実行ページのツリー：対象フォルダ > 弥生会計 > (a.txt, sub > b.txt)
                var folder = MainModel.Instance.FolderHierarchy.Single().Children.Single();
                // The only child of the single root is the selected subfolder, so the unselected
                // subfolder does not appear in the tree.
                Assert.Equal("弥生会計", folder.Name);
                Assert.Equal(new[] { "a.txt", "sub" }, folder.Children.Select(d => d.Name).OrderBy(d => d));
                Assert.Equal("b.txt", folder.Children.Single(d => d.Name == "sub").Children.Single().Name);
            }
        }

        [Fact]
        public void LocalBackup_CancelledDuringCreation_LeavesNoZip()
        {
            using (var target = new WorkingFolder())
            using (var save = new WorkingFolder())
            {
                TestData.WriteFile(target.TempFolder.FullName, Path.Combine("data", "a.txt"), "a");
                TestData.WriteFile(target.TempFolder.FullName, Path.Combine("data", "b.txt"), "b");
                TestData.SelectBackupFolders(target.TempFolder.FullName, "data");
                MainModel.Instance.UseObtatoDrive = false;
                MainModel.Instance.SelectedBackupFolder = save.TempFolder.FullName;
                // The same CancelationCommand is handed to CreateArchive and captured by the
                // progress callback, so cancelling inside the callback stops the run that is in
                // progress.
                var cancelToken = new CancelationCommand();

                // 最初の進捗通知で［キャンセル］を押す
                Assert.Throws<OperationCanceledException>(() => MainModel.Instance.CreateArchive(message => cancelToken.DoCancel(), cancelToken));

                // After the cancellation the save folder must be empty, so a partly written zip is
                // not left behind.
                Assert.Empty(save.TempFolder.GetFiles());
            }
        }

        [Fact]
        public void LocalBackup_ToMissingFolder_FailsWithZipCreationMessage()
        {
            using (var target = new WorkingFolder())
            {
                TestData.WriteFile(target.TempFolder.FullName, Path.Combine("data", "a.txt"), "a");
                TestData.SelectBackupFolders(target.TempFolder.FullName, "data");
                MainModel.Instance.UseObtatoDrive = false;
                // This save folder is never created, so writing the zip must fail.
                MainModel.Instance.SelectedBackupFolder = Path.Combine(target.TempFolder.FullName, "missing");

                var result = MainModel.Instance.CreateArchive(null, new CancelationCommand());

                // The failure comes back in the result instead of being thrown, and its message
                // must be Resources.MSG004.
                Assert.False(result.IsSuccess);
                Assert.Equal(Resources.MSG004, result.Message);
            }
        }
    }
}
