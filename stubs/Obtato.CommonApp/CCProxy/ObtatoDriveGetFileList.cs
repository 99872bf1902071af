// 代替実装（スタブ）: メーカーの Obtato.CommonApp（ObtatoDrive クライアント）はここでは入手できないため、
// 環境変数 OBTATO_DRIVE_FOLDER が指すローカルフォルダを ObtatoDrive として扱う。
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obtato.CommonApp.CCProxy
{
    /// <summary>
    /// ObtatoDrive 上のファイル一覧の取得。
    /// </summary>
    public class ObtatoDriveGetFileList
    {
        /// <summary>
        /// ドライブ直下の指定したフォルダ以下のファイルとフォルダを取得する。
        /// </summary>
        /// <param name="rootId">ルートID（このスタンドインでは使用しない）。</param>
        /// <param name="fileId">ファイルID（このスタンドインでは使用しない）。</param>
        /// <param name="folderName">ドライブ直下のフォルダ名。</param>
        /// <returns>取得結果。フォルダがない場合は空。</returns>
        public ObtatoDriveGetFileListResult Execute(long rootId, long fileId, string folderName)
        {
            var folder = new DirectoryInfo(Path.Combine(LocalDrive.GetRootFolder(), folderName));
            return new ObtatoDriveGetFileListResult
            {
                Files = folder.Exists ? CreateFiles(folder) : new List<ObtatoDriveFileInfoResult>()
            };
        }

        /// <summary>
        /// フォルダ内のフォルダとファイルの情報を作成する。
        /// </summary>
        /// <param name="folder">対象のフォルダ。</param>
        /// <returns>フォルダとファイルの情報。</returns>
        private static List<ObtatoDriveFileInfoResult> CreateFiles(DirectoryInfo folder)
        {
            var folders = folder.GetDirectories().Select(d => new ObtatoDriveFileInfoResult
            {
                FileName = d.Name,
                FileId = LocalDrive.GetId(d.FullName),
                Children = CreateFiles(d)
            });
            var files = folder.GetFiles().Select(d => new ObtatoDriveFileInfoResult
            {
                FileName = d.Name,
                FileId = LocalDrive.GetId(d.FullName),
                Children = new List<ObtatoDriveFileInfoResult>()
            });
            return folders.Concat(files).ToList();
        }
    }

    /// <summary>
    /// ObtatoDrive 上のファイル一覧の取得結果。
    /// </summary>
    public class ObtatoDriveGetFileListResult
    {
        /// <summary>
        /// ファイルとフォルダを取得する。
        /// </summary>
        public List<ObtatoDriveFileInfoResult> Files { get; internal set; }
    }

    /// <summary>
    /// ObtatoDrive 上のファイルまたはフォルダの情報。
    /// </summary>
    public class ObtatoDriveFileInfoResult
    {
        /// <summary>
        /// 名前を取得する。
        /// </summary>
        public string FileName { get; internal set; }

        /// <summary>
        /// ファイルIDを取得する。
        /// </summary>
        public long FileId { get; internal set; }

        /// <summary>
        /// 子のファイルとフォルダを取得する（ファイルの場合は空）。
        /// </summary>
        public List<ObtatoDriveFileInfoResult> Children { get; internal set; }
    }
}
