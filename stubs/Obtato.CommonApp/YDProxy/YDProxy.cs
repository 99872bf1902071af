// 代替実装（スタブ）: メーカーの Obtato.CommonApp（ObtatoDrive クライアント）はここでは入手できないため、
// 環境変数 OBTATO_DRIVE_FOLDER が指すローカルフォルダを ObtatoDrive として扱う。
using System.IO;
using Obtato.CommonApp.CCProxy;

namespace Obtato.CommonApp.YDProxy
{
    /// <summary>
    /// ObtatoDrive へのデータ送信。
    /// </summary>
    public class YDProxy
    {
        /// <summary>
        /// 移行用データを置くドライブ直下のフォルダ名（DataExportTool の Resources.ObtatoDriveFolderName と同じ）。
        /// </summary>
        private const string MigrationFolderName = "PC移行データ";

        /// <summary>
        /// 移行用データを移行用フォルダにコピーする。
        /// </summary>
        /// <param name="filePath">移行用データのパス。</param>
        /// <returns>送信結果。</returns>
        public MigrationToolFileStatus SendMigrationToolFile(string filePath)
        {
            var folder = Directory.CreateDirectory(Path.Combine(LocalDrive.GetRootFolder(), MigrationFolderName));
            var file = new FileInfo(filePath);
            if (new DriveInfo(folder.Root.FullName).AvailableFreeSpace < file.Length)
            {
                return MigrationToolFileStatus.OutOfSpace;
            }

            try
            {
                file.CopyTo(Path.Combine(folder.FullName, file.Name), true);
                return MigrationToolFileStatus.Success;
            }
            catch (IOException)
            {
                return MigrationToolFileStatus.Error;
            }
        }
    }

    /// <summary>
    /// 移行用データの送信結果。
    /// </summary>
    public enum MigrationToolFileStatus
    {
        /// <summary>
        /// 成功。
        /// </summary>
        Success = 0,

        /// <summary>
        /// 使用可能なお客様番号がない（契約の確認はこのスタンドインでは行わないため返さない）。
        /// </summary>
        NotFoundCustomerNo = 1,

        /// <summary>
        /// 容量不足。
        /// </summary>
        OutOfSpace = 2,

        /// <summary>
        /// 失敗。
        /// </summary>
        Error = 3,
    }
}
