/*
 * Wraps the drive operations in one object whose lifetime brackets proxy setup and teardown. The
 * static constructor and every instance constructor call CCProxySetup.Setup, and Dispose calls
 * CCProxySetup.Teardown, so callers create an instance, run the availability check, listing,
 * download or upload, and then dispose it. The availability check, listing and upload log any
 * exception and return a fallback value: false, null or TargetFolderStatus.Error. A download that
 * reports a non-success result is logged and returns false, while an exception thrown during the
 * download reaches the caller. Listing turns the file info results into a tree of ObtatoDriveItem
 * objects recursively.
 */
using CCP = Obtato.CommonApp.CCProxy;

using System;
using System.Collections.Generic;
using System.Linq;

using Obtato.CommonApp.CCProxy;
using Obtato.CommonApp.YDProxy;

using Obtato.DataExportTool.Enums;
using Obtato.DataExportTool.Models;
using Obtato.DataExportTool.Properties;

namespace Obtato.DataExportTool.Logics
{
    /// <summary>
    /// MyPortalとの通信機能を有効化するとともにYayoiDriveのデータ取得する操作を定義する。
    /// </summary>
    internal class MyPortalProxyCommand : IDisposable
    {
        /// <summary>
        /// ロギングオブジェクトを生成する。
        /// </summary>
        private Loggers.Logger logger = new Loggers.Logger();

        /// <summary>
        /// 静的コンストラクタ。
        /// </summary>
        static MyPortalProxyCommand()
        {
            // 初期化のみ必要なため
            CCProxySetup setup = new CCProxySetup();
            setup.Setup();
        }

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        public MyPortalProxyCommand()
        {
            CCProxySetup setup = new CCProxySetup();
            // Setup runs for each instance as well as once in the static constructor, and each
            // instance's Dispose makes its own Teardown call.
            setup.Setup();
        }

        #region IDisposable メンバ
        /// <summary>
        /// インスタンスを破棄する。
        /// </summary>
        public void Dispose()
        {
            // Teardown goes through a new CCProxySetup object because the one created in the
            // constructor is not kept in a field.
            new CCProxySetup().Teardown();
        }
        #endregion

        #region 内部実装
        /// <summary>
        /// ObtatoDriveを利用できるか示す値を取得する。
        /// </summary>
        /// <returns>利用できる場合は真、それ以外は偽。</returns>
        public bool IsObtatoDriveIsAvailable()
        {
            try
            {
                // 弥生ドライブサーバー稼働状況の取得
                ObtatoDriveIsAvailableResult state = new ObtatoDriveIsAvailable().Execute();
                return state.IsAvailable;
            }
            catch (Exception ex)
            {
                // A failed status query is logged and reported as unavailable, so callers cannot
                // tell an error apart from a server that reports it is not available.
                logger.Error(new Loggers.MaintenanceCode(11911), "ObtatoDriveの利用可否状態の確認に失敗しました。", ex);
                return false;
            }
        }

        /// <summary>
        /// マイポータルからYayoiDriveのファイルリストを取得する。
        /// </summary>
        /// <returns>ObtatoDriveの表示データ用のリスト。</returns>
        public IList<ObtatoDriveItem> GetFileList()
        {
            try
            {
                // 弥生ドライブにあるバックアップファイルリストを取得する
                ObtatoDriveGetFileListResult ddFiles = new ObtatoDriveGetFileList().Execute(0, 0, Resources.ObtatoDriveFolderName);
                // Only FileName, FileId and Children are copied from each result. A null Files
                // collection yields an empty list, not null.
                IList<ObtatoDriveItem> result = CreateObtatoDriveItem(ddFiles.Files);

                // TreeViewに格納しているが親情報がないため、親情報をセットする
                foreach (ObtatoDriveItem item in result)
                {
                    // ApplyParentId is called here only on the top-level items of the returned
                    // list.
                    item.ApplyParentId();
                }

                return result;
            }
            catch (Exception ex)
            {
                Loggers.Logger logger = new Loggers.Logger();
                logger.Error(Loggers.MaintenanceCode.CCProxy, "弥生ドライブファイル一覧取得に失敗しました。", ex);
                // Null, not an empty list, signals failure, so callers must tell null apart from a
                // folder with no files.
                return null;
            }
        }

        /// <summary>
        /// {rootId}の{fileId}ファイルを{destPath}にコピー。
        /// </summary>
        /// <param name="hwnd">呼び出し元のウィンドウハンドル。</param>
        /// <param name="rootId">8桁以下のルートID。ワークフォルダ直下のファイルは0。</param>
        /// <param name="fileId">ファイルID。</param>
        /// <param name="destPath">コピー先のローカルフォルダパス(絶対パス）。</param>
        /// <param name="callbackProgress">処理状態変更の都度、呼び出されるデリゲートメソッド。</param>
        /// <param name="cancelAct">自身の実行をキャンセルしたい場合に呼び出されるデリゲートメソッド。</param>
        /// <returns>成功時は真、失敗時は偽。</returns>
        public bool DownloadFile(IntPtr hwnd, long rootId, long fileId, string destPath, Action<long, long> callbackProgress, Func<bool> cancelAct)
        {
            try
            {
                // 弥生ドライブからダウンロードを実施する
                ObtatoDriveDownloadDataResult ddData = new ObtatoDriveDownloadData().Execute(hwnd, rootId, fileId, destPath, callbackProgress, cancelAct);
                // Only ResultType.Success counts as success. Any other result type is logged with
                // its code and message and returns false.
                if (ddData.Result.ResultType == ResultType.Success)
                {
                    return true;
                }

                Loggers.Logger.Default.Error(Loggers.MaintenanceCode.CCProxy, "弥生ドライブからのファイルダウンロードに失敗しました。\r\n" + ddData.Result.ResultCode + "\r\n" + ddData.Result.ResultMessage);
                return false;
            }
            catch (Exception)
            {
                // Exceptions from the download are rethrown unchanged. Unlike the other methods,
                // this one does not turn them into a false result.
                throw;
            }
        }

        /// <summary>
        /// ObtatoDriveへバックアップデータ送信を送信する。
        /// </summary>
        /// <param name="filePath">バックアップデータのパス。</param>
        /// <returns>状態コード</returns>
        public TargetFolderStatus SendObtatoDriveBackup(string filePath)
        {
            try
            {
                // ObtatoDriveへバックアップデータ送信を送信する
                Obtato.CommonApp.YDProxy.YDProxy proxy = new Obtato.CommonApp.YDProxy.YDProxy();
                // The integer returned by SendMigrationToolFile is cast directly to
                // TargetFolderStatus, so its values must match the enum's numeric values.
                return (TargetFolderStatus)proxy.SendMigrationToolFile(filePath);
            }
            catch (Exception ex)
            {
                // エラーログは記録する
                Loggers.Logger logger = new Loggers.Logger();
                logger.Error(Loggers.MaintenanceCode.YDProxy, "弥生ドライブへのデータ送信に失敗しました。", ex);
                // Any exception is logged under the YDProxy maintenance code and reported as
                // TargetFolderStatus.Error.
                return TargetFolderStatus.Error;
            }
        }

        /// <summary>
        /// ObtatoDriveFileInfoResultからYayoiDriveItemを作成する
        /// </summary>
        /// <param name="files">ObtatoDrive上ファイル情報</param>
        /// <returns>ObtatoDrive表示用ファイル情報</returns>
        private IList<ObtatoDriveItem> CreateObtatoDriveItem(IEnumerable<ObtatoDriveFileInfoResult> files)
        {
            List<ObtatoDriveItem> items = new List<ObtatoDriveItem>();
            // Recursion stops at items whose Children is null or empty, and the null fallback
            // keeps a leaf with a null collection from throwing. For example, a folder holding two
            // files yields one item whose Children holds two items with empty lists.
            foreach (ObtatoDriveFileInfoResult file in files ?? Enumerable.Empty<ObtatoDriveFileInfoResult>())
            {
                ObtatoDriveItem item = new ObtatoDriveItem
                {
                    Name = file.FileName,
                    FileId = file.FileId,
                    Children = new List<ObtatoDriveItem>(this.CreateObtatoDriveItem(file.Children))
                };
                items.Add(item);
            }

            return items;
        }
        #endregion
    }
}
