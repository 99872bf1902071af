/*
 * Holds the single shared set of user choices for a backup or restore run and performs the steps
 * through helper commands. Backup builds a ZIP of BackupFiles, either in the chosen folder or in
 * the temp folder when the cloud drive is used, and that ZIP can then be sent with
 * UploadObtatoDrive. Restore lists the drive's files as flat MigrationItem entries through
 * RefreshMigrationFiles and downloads the selected one. The proxy command is owned through
 * _Disposables and the current ReplaceCommand through RestoreReplace, and Dispose releases both.
 */
namespace Obtato.DataExportTool.Models
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Obtato.DataExportTool.Commands;
    using Obtato.DataExportTool.Enums;
    using Obtato.DataExportTool.Logics;
    using Obtato.DataExportTool.Properties;

    /// <summary>
    /// 画面をまたいで保持するユーザーの選択内容と、バックアップ/復元の処理
    /// </summary>
    internal class MainModel : IDisposable
    {
        /// <summary>
        /// 終了時に破棄するリソース
        /// </summary>
        private readonly CompositeDisposable _Disposables = new CompositeDisposable();

        /// <summary>
        /// ObtatoDriveとの通信
        /// </summary>
        private readonly MyPortalProxyCommand _ProxyCommand = new MyPortalProxyCommand();

        /// <summary>
        /// 復元上書き管理
        /// </summary>
        private ReplaceCommand _RestoreReplace;

        /// <summary>
        /// インスタンス
        /// </summary>
        public static MainModel Instance { get; } = new MainModel();

        /// <summary>
        /// バックアップモードかどうか（False:復元モード）
        /// </summary>
        public bool IsBackupMode { get; set; }

        /// <summary>
        /// クラウドドライブを使用するかどうか
        /// </summary>
        public bool UseObtatoDrive { get; set; }

        /// <summary>
        /// バックアップするフォルダ
        /// </summary>
        public string TargetFolder { get; set; }

        /// <summary>
        /// バックアップするファイル
        /// </summary>
        public FileInfo[] BackupFiles { get; set; }

        /// <summary>
        /// バックアップの保存先フォルダ
        /// </summary>
        public string SelectedBackupFolder { get; set; }

        /// <summary>
        /// 作成したバックアップファイルのパス
        /// </summary>
        public string ResultBackupFilePath { get; set; }

        /// <summary>
        /// 復元する Zip ファイル
        /// </summary>
        public string SelectedLocalZipFile { get; set; }

        /// <summary>
        /// ObtatoDrive上の移行用データ
        /// </summary>
        public List<MigrationItem> MigrationFiles { get; private set; } = new List<MigrationItem>();

        /// <summary>
        /// 復元するObtatoDrive上の移行用データ
        /// </summary>
        public MigrationItem SelectedMigrationFile { get; set; }

        /// <summary>
        /// 復元上書き管理（差し替え時に前のものを破棄する）
        /// </summary>
        public ReplaceCommand RestoreReplace
        {
            get => this._RestoreReplace;
            set
            {
                // Assigning a new value disposes the previous one first, so the model owns at most
                // one ReplaceCommand. Assigning null only disposes the current one.
                this._RestoreReplace?.Dispose();
                this._RestoreReplace = value;
            }
        }

        /// <summary>
        /// バックアップするファイルのフォルダ階層
        /// </summary>
        public IEnumerable<FolderNode> FolderHierarchy
        {
            get
            {
                // The tree is rebuilt on every read, and BackupFiles must be set first because
                // foreach throws on null. The root carries the full target folder. Each file adds
                // one node per segment of its path relative to that folder. For example, target
                // C:\Data and file C:\Data\a\b.txt give root, then a, then b.txt.
                var root = new FolderNode(this.TargetFolder);
                foreach (var file in this.BackupFiles)
                {
                    var node = root;
                    foreach (var name in new RelationalFileInfo(file, this.TargetFolder).RelationalPath.Split(Path.DirectorySeparatorChar))
                    {
                        node = node.GetOrAddChild(name);
                    }
                }

                // Wrapped in a one-element array so the root itself is the single top-level item.
                return new[] { root };
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private MainModel()
        {
            // Adding the proxy here ties its lifetime to the model, and Dispose releases it.
            this._Disposables.Add(this._ProxyCommand);
        }

        /// <summary>
        /// バックアップするファイルの ZIP ファイルを作成する（クラウドドライブを使用する場合は一時フォルダに作成する）
        /// </summary>
        /// <param name="callbackProgress">進捗メッセージ通知用コールバック</param>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <returns>作成結果</returns>
        public ZipCommandResult CreateArchive(Action<string> callbackProgress, CancelationCommand cancelToken)
        {
            var zipCommand = new ZipCommand();
            // The same delegate instance is added to the token's handlers and later removed from
            // them, so a cancel request reaches this ZipCommand only while it is archiving.
            Action cancelMethodRef = zipCommand.DoCancel;
            try
            {
                cancelToken?.CallbackHandlers.Add(cancelMethodRef);

                // When the cloud drive is used, the ZIP goes to the system temp folder and
                // SelectedBackupFolder is ignored.
                string saveLocation = this.UseObtatoDrive ? Path.GetTempPath() : this.SelectedBackupFolder;
                return zipCommand.CreateArchiveFile(saveLocation, this.TargetFolder, this.BackupFiles, callbackProgress);
            }
            finally
            {
                // The handler is removed even when archiving throws, so a later cancel on the same
                // token does not call into this finished command.
                cancelToken?.CallbackHandlers.Remove(cancelMethodRef);
            }
        }

        /// <summary>
        /// ObtatoDriveを利用できるかどうか
        /// </summary>
        /// <returns>True:利用できる False:利用できない</returns>
        public bool IsObtatoDriveIsAvailable() => this._ProxyCommand.IsObtatoDriveIsAvailable();

        /// <summary>
        /// ObtatoDriveにバックアップファイルを送信する
        /// </summary>
        /// <param name="zipPath">バックアップファイルのパス</param>
        /// <returns>送信結果</returns>
        public TargetFolderStatus UploadObtatoDrive(string zipPath) => this._ProxyCommand.SendObtatoDriveBackup(zipPath);

        /// <summary>
        /// ObtatoDrive上の移行用データの一覧を取得し直し、先頭のデータを選択する
        /// </summary>
        public void RefreshMigrationFiles()
        {
            var files = new List<MigrationItem>();
            // A null list from the proxy is treated as empty, which leaves MigrationFiles empty
            // and SelectedMigrationFile null.
            foreach (var item in this._ProxyCommand.GetFileList() ?? Enumerable.Empty<ObtatoDriveItem>())
            {
                AddMigrationFiles(files, item);
            }

            // The list is replaced rather than cleared, so a caller still holding the old list
            // keeps its contents.
            this.MigrationFiles = files;
            this.SelectedMigrationFile = files.FirstOrDefault();
        }

        /// <summary>
        /// ObtatoDriveからファイルをダウンロードする
        /// </summary>
        /// <param name="hwnd">呼び出し元のウィンドウハンドル</param>
        /// <param name="rootId">ルートID</param>
        /// <param name="fileId">ファイルID</param>
        /// <param name="destPath">保存先のファイルパス</param>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <param name="callbackProgress">進捗メッセージ通知用コールバック</param>
        /// <returns>True:成功 False:失敗</returns>
        public bool DownloadObtatoDrive(IntPtr hwnd, long rootId, long fileId, string destPath, CancelationCommand cancelToken, Action<string> callbackProgress)
        {
            var progressCommand = new DownloadProgressCommand(callbackProgress);
            // cancelToken must not be null here, because its GetIsCancel method is passed as the
            // cancel check. Progress messages reach callbackProgress through
            // DownloadProgressCommand.
            return this._ProxyCommand.DownloadFile(hwnd, rootId, fileId, destPath, progressCommand.UpdateProgressMessage, cancelToken.GetIsCancel);
        }

        /// <summary>
        /// 最後に作成したバックアップファイルがあるObtatoDrive上のフォルダを取得する
        /// </summary>
        /// <returns>ObtatoDrive上のフォルダ</returns>
        public string GetObtatoDriveBackupFolder()
        {
            // Matching is by file name only, against the list from the last RefreshMigrationFiles
            // call. The upload is found only if that call ran after it. The first entry with the
            // name wins, and null is returned when none matches.
            string fileName = Path.GetFileName(this.ResultBackupFilePath);
            return this.MigrationFiles.FirstOrDefault(d => d.FileName == fileName)?.FolderPath;
        }

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        public void Dispose()
        {
            // Setting the property to null disposes the current ReplaceCommand through its setter
            // before the proxy is released.
            this.RestoreReplace = null;
            this._Disposables.Dispose();
        }

        /// <summary>
        /// ObtatoDrive上の項目に含まれるファイルを移行用データとして追加する
        /// </summary>
        /// <param name="files">追加先</param>
        /// <param name="item">ObtatoDrive上の項目</param>
        private static void AddMigrationFiles(List<MigrationItem> files, ObtatoDriveItem item)
        {
            // An item with children is treated as a folder, and only its descendants are added. An
            // item without children is added as a file. Children must not be null, since Any
            // throws on null.
            if (item.Children.Any())
            {
                foreach (var child in item.Children)
                {
                    AddMigrationFiles(files, child);
                }

                return;
            }

            // 一覧取得したフォルダから親をたどり、フォルダパスとルートID（一番上のフォルダのID）を求める
            var folders = new List<string>();
            ObtatoDriveItem root = null;
            // Walks up the Parent links, which ApplyParentId must already have set. Each step
            // prepends a name, so folders ends up outermost-first and root ends up as the topmost
            // ancestor. For a top-level file Parent is null, the loop does not run, and RootId
            // becomes 0.
            for (var parent = item.Parent; parent != null; parent = parent.Parent)
            {
                folders.Insert(0, parent.Name);
                root = parent;
            }

            // The drive's folder name from resources goes first. For example, a file x.zip under A
            // then B gives FolderPath as that name\A\B, with RootId equal to A's FileId.
            folders.Insert(0, Resources.ObtatoDriveFolderName);
            files.Add(new MigrationItem
            {
                FileName = item.Name,
                FolderPath = Path.Combine(folders.ToArray()),
                FileId = item.FileId,
                RootId = root?.FileId ?? 0,
            });
        }
    }
}
