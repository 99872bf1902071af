/*
 * Tests of backup to and restore from the drive, which the stub CCProxy classes build from the
 * folder named by the OBTATO_DRIVE_FOLDER environment variable. xUnit creates a new instance of
 * this class for each test, so the constructor points the variable at a fresh temporary folder
 * before every test, and Dispose removes the variable and the folder afterwards. The tests upload
 * a zip and find it in MigrationFiles, download a listed zip byte for byte and restore it, cancel
 * a download, and check that the drive is reported as unavailable when the variable is missing or
 * names a folder that does not exist. The environment variable is shared by the whole process, so
 * these tests depend on each one resetting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Enums;
using Obtato.DataExportTool.Logics;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Properties;
using Xunit;

namespace Obtato.DataExportTool.Tests
{
    /// <summary>
    /// ObtatoDrive（stubs/Obtato.CommonApp：環境変数のフォルダ）へのバックアップと復元
    /// </summary>
    public class ObtatoDriveTests : IDisposable
    {
        /// <summary>
        /// This must be the same variable name that LocalDrive reads.
        /// </summary>
        private const string DriveSetting = "OBTATO_DRIVE_FOLDER";

        private readonly WorkingFolder Drive = new WorkingFolder();

        public ObtatoDriveTests()
        {
            // This runs before each test, so every test starts with its own empty drive folder.
            Environment.SetEnvironmentVariable(DriveSetting, this.Drive.TempFolder.FullName);
        }

        public void Dispose()
        {
            // Setting the variable to null removes it from the process.
            Environment.SetEnvironmentVariable(DriveSetting, null);
            this.Drive.Dispose();
        }

        [Fact]
        public void DriveBackup_UploadsZipThatThenAppearsInMigrationFiles()
        {
            using (var target = new WorkingFolder())
            {
                TestData.WriteFile(target.TempFolder.FullName, Path.Combine("data", "a.txt"), "a");
                TestData.SelectBackupFolders(target.TempFolder.FullName, "data");
                MainModel.Instance.UseObtatoDrive = true;
                // The drive is available here because the variable names an existing folder.
                Assert.True(MainModel.Instance.IsObtatoDriveIsAvailable());

                var zip = MainModel.Instance.CreateArchive(null, new CancelationCommand());
                Assert.True(zip.IsSuccess);
                // With the drive turned on, the zip is created in the system temp folder.
                // GetTempPath ends with a separator but GetDirectoryName does not, so the expected
                // path is normalised and its trailing separator is trimmed before comparing.
                Assert.Equal(Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar), Path.GetDirectoryName(zip.ZipFilePath));
                MainModel.Instance.ResultBackupFilePath = zip.ZipFilePath;
                // UploadObtatoDrive must report TargetFolderStatus.Success.
                Assert.Equal(TargetFolderStatus.Success, MainModel.Instance.UploadObtatoDrive(zip.ZipFilePath));
                // The local zip is deleted so that the only copy left is the one on the drive,
                // which the listing at 876 reads.
                File.Delete(zip.ZipFilePath);
                MainModel.Instance.RefreshMigrationFiles();

                // Exactly one migration file is listed, and it has the uploaded zip's name.
                var item = Assert.Single(MainModel.Instance.MigrationFiles);
                Assert.Equal(Path.GetFileName(zip.ZipFilePath), item.FileName);
                // RootId is 0 because the zip sits directly under the listed folder.
                Assert.Equal(0, item.RootId);
                Assert.Equal(Resources.ObtatoDriveFolderName, MainModel.Instance.GetObtatoDriveBackupFolder());
            }
        }

        [Fact]
        public void DriveRestore_DownloadsSameBytesThenRestores()
        {
            using (var source = new WorkingFolder())
            using (var download = new WorkingFolder())
            using (var restore = new WorkingFolder())
            {
                string a = TestData.WriteFile(source.TempFolder.FullName, Path.Combine("data", "a.txt"), "あいう");
                // The zip is put one folder level deeper inside the migration folder, to test
                // nested listings.
                string driveFolder = Directory.CreateDirectory(Path.Combine(this.Drive.TempFolder.FullName, Resources.ObtatoDriveFolderName, "2026")).FullName;
                string zip = TestData.CreateBackup(source.TempFolder.FullName, driveFolder);
                MainModel.Instance.UseObtatoDrive = true;

                MainModel.Instance.RefreshMigrationFiles();
                // RefreshMigrationFiles also selects a file; with a single zip on the drive, that
                // zip is the one selected.
                var item = MainModel.Instance.SelectedMigrationFile;
                Assert.Equal(Path.GetFileName(zip), item.FileName);
                // FolderPath is the path of the zip's folder relative to the drive root.
                Assert.Equal(Path.Combine(Resources.ObtatoDriveFolderName, "2026"), item.FolderPath);
                // Because the zip is not directly under the listed folder, its RootId is not 0.
                Assert.NotEqual(0, item.RootId);

                var messages = new List<string>();
                string downloaded = Path.Combine(download.TempFolder.FullName, item.FileName);
                var cancelToken = new CancelationCommand();
                // messages.Add collects every progress message, and the download must report
                // success.
                Assert.True(MainModel.Instance.DownloadObtatoDrive(IntPtr.Zero, item.RootId, item.FileId, downloaded, cancelToken, messages.Add));
                Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(downloaded));
                // The last progress message must show completion, ending with "100 %".
                Assert.EndsWith("100 %", messages[messages.Count - 1]);

                // The downloaded zip is restored into an empty folder: expanding it first, then
                // copying the files into place.
                MainModel.Instance.RestoreReplace = new ReplaceCommand(restore.TempFolder.FullName);
                Assert.True(MainModel.Instance.RestoreReplace.ExecuteExpand(downloaded, null, cancelToken).IsSuccess);
                Assert.True(MainModel.Instance.RestoreReplace.ExecuteReplace(null, cancelToken).IsSuccess);
                Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(restore.TempFolder.FullName, "data", "a.txt")));
            }
        }

        [Fact]
        public void DriveRestore_CancelledDownload_FailsAndLeavesNoFile()
        {
            using (var source = new WorkingFolder())
            using (var download = new WorkingFolder())
            {
                TestData.WriteFile(source.TempFolder.FullName, Path.Combine("data", "a.txt"), "a");
                TestData.CreateBackup(source.TempFolder.FullName, Directory.CreateDirectory(Path.Combine(this.Drive.TempFolder.FullName, Resources.ObtatoDriveFolderName)).FullName);
                MainModel.Instance.RefreshMigrationFiles();
                var item = MainModel.Instance.SelectedMigrationFile;
                string downloaded = Path.Combine(download.TempFolder.FullName, item.FileName);
                var cancelToken = new CancelationCommand();
                // Cancelling before the download starts means the very first check sees the
                // cancellation.
                cancelToken.DoCancel();

                // A cancelled download returns false, and no file may be left at the destination
                // path.
                Assert.False(MainModel.Instance.DownloadObtatoDrive(IntPtr.Zero, item.RootId, item.FileId, downloaded, cancelToken, null));
                Assert.False(File.Exists(downloaded));
            }
        }

        [Fact]
        public void DriveNotAvailable_WhenSettingUnsetOrFolderMissing()
        {
            // The variable names a folder that was never created.
            Environment.SetEnvironmentVariable(DriveSetting, Path.Combine(this.Drive.TempFolder.FullName, "missing"));
            Assert.False(MainModel.Instance.IsObtatoDriveIsAvailable());

            // The variable is removed altogether.
            Environment.SetEnvironmentVariable(DriveSetting, null);
            Assert.False(MainModel.Instance.IsObtatoDriveIsAvailable());

            // 一覧が取得できない場合は空（復元データ選択ページは MSG008 を表示する）
            MainModel.Instance.RefreshMigrationFiles();
            // When the list cannot be read, MigrationFiles is empty and nothing is selected.
            Assert.Empty(MainModel.Instance.MigrationFiles);
            Assert.Null(MainModel.Instance.SelectedMigrationFile);
        }
    }
}
