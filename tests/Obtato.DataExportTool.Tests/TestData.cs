/*
 * Test helpers that write files into nested folders and drive the shared MainModel singleton to
 * select folders and build a backup ZIP. CreateBackup selects folders, turns off the drive option
 * and sets the save folder before calling CreateArchive.
 */
using System.IO;
using System.Linq;
using Obtato.DataExportTool.Commands;
using Obtato.DataExportTool.Logics;
using Obtato.DataExportTool.Models;
using Xunit;

// MainModel は単一のインスタンスのため、テストを並列に実行しない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtato.DataExportTool.Tests
{
    /// <summary>
    /// テスト用のファイルとバックアップを作成する
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// フォルダを作成しながらファイルを書き込む
        /// </summary>
        public static string WriteFile(string folder, string relativePath, string content)
        {
            string path = Path.Combine(folder, relativePath);
            // Creates every missing parent level first, so a relative path such as "a/b/c.txt"
            // writes into newly created a and a/b.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// バックアップ対象のフォルダを選んだ状態にする（画面のフォルダ選択と同じく、サブフォルダ以下のファイルを対象にする）
        /// </summary>
        public static void SelectBackupFolders(string targetFolder, params string[] subFolders)
        {
            MainModel.Instance.TargetFolder = targetFolder;
            // Each subfolder name is joined to targetFolder, and ToArray makes the model hold a
            // fixed list rather than a deferred query.
            MainModel.Instance.BackupFiles = CommonUtil.GetTargetFiles(subFolders.Select(d => new DirectoryInfo(Path.Combine(targetFolder, d)))).ToArray();
        }

        /// <summary>
        /// targetFolder のサブフォルダをすべてバックアップした ZIP ファイルを saveFolder に作成する
        /// </summary>
        public static string CreateBackup(string targetFolder, string saveFolder)
        {
            // Passes the names of all immediate subfolders of targetFolder.
            SelectBackupFolders(targetFolder, new DirectoryInfo(targetFolder).GetDirectories().Select(d => d.Name).ToArray());
            MainModel.Instance.UseObtatoDrive = false;
            MainModel.Instance.SelectedBackupFolder = saveFolder;
            var result = MainModel.Instance.CreateArchive(null, new CancelationCommand());
            // Stops the test with the archive's message on failure, so callers only receive a
            // successful result's path.
            Assert.True(result.IsSuccess, result.Message);
            return result.ZipFilePath;
        }
    }
}
