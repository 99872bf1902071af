// 代替実装（スタブ）: メーカーの Obtato.CommonApp（ObtatoDrive クライアント）はここでは入手できないため、
// 環境変数 OBTATO_DRIVE_FOLDER が指すローカルフォルダを ObtatoDrive として扱う。
using System;
using System.IO;
using System.Linq;

namespace Obtato.CommonApp.CCProxy
{
    /// <summary>
    /// ObtatoDrive からのファイルのダウンロード。
    /// </summary>
    public class ObtatoDriveDownloadData
    {
        /// <summary>
        /// 一度にコピーするバイト数。
        /// </summary>
        private const int ChunkSize = 81920;

        /// <summary>
        /// ファイルを分割してコピーし、都度進捗を通知する。
        /// </summary>
        /// <param name="hwnd">呼び出し元のウィンドウハンドル（このスタンドインでは使用しない）。</param>
        /// <param name="rootId">ルートID（ファイルIDだけで特定できるため使用しない）。</param>
        /// <param name="fileId">ファイルID。</param>
        /// <param name="destPath">保存先のファイルパス。</param>
        /// <param name="callbackProgress">進捗（現在のバイト数、全体のバイト数）の通知先。</param>
        /// <param name="cancelAct">中断する場合に真を返すデリゲート。</param>
        /// <returns>ダウンロード結果。</returns>
        public ObtatoDriveDownloadDataResult Execute(IntPtr hwnd, long rootId, long fileId, string destPath, Action<long, long> callbackProgress, Func<bool> cancelAct)
        {
            string root = LocalDrive.GetRootFolder();
            string srcPath = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).FirstOrDefault(d => LocalDrive.GetId(d) == fileId);
            if (srcPath == null)
            {
                return ObtatoDriveDownloadDataResult.Create(ResultType.Error, $"ファイルが見つかりません。（FileID:{fileId}）");
            }

            try
            {
                bool isCanceled = false;
                using (var src = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var dst = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[ChunkSize];
                    long current = 0;
                    int length;
                    callbackProgress?.Invoke(current, src.Length);
                    while ((length = src.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (cancelAct?.Invoke() == true)
                        {
                            isCanceled = true;
                            break;
                        }

                        dst.Write(buffer, 0, length);
                        current += length;
                        callbackProgress?.Invoke(current, src.Length);
                    }
                }

                if (isCanceled)
                {
                    File.Delete(destPath);
                    return ObtatoDriveDownloadDataResult.Create(ResultType.Canceled, "ダウンロードを中断しました。");
                }

                return ObtatoDriveDownloadDataResult.Create(ResultType.Success, string.Empty);
            }
            catch (IOException ex)
            {
                return ObtatoDriveDownloadDataResult.Create(ResultType.Error, ex.Message);
            }
        }
    }

    /// <summary>
    /// ObtatoDrive からのダウンロード結果。
    /// </summary>
    public class ObtatoDriveDownloadDataResult
    {
        /// <summary>
        /// 処理結果を取得する。
        /// </summary>
        public ObtatoDriveResult Result { get; private set; }

        /// <summary>
        /// 結果を作成する。
        /// </summary>
        /// <param name="type">結果の種類。</param>
        /// <param name="message">メッセージ。</param>
        /// <returns>作成した結果。</returns>
        internal static ObtatoDriveDownloadDataResult Create(ResultType type, string message)
        {
            return new ObtatoDriveDownloadDataResult
            {
                Result = new ObtatoDriveResult { ResultType = type, ResultCode = (int)type, ResultMessage = message }
            };
        }
    }

    /// <summary>
    /// ObtatoDrive の操作の処理結果。
    /// </summary>
    public class ObtatoDriveResult
    {
        /// <summary>
        /// 結果の種類を取得する。
        /// </summary>
        public ResultType ResultType { get; internal set; }

        /// <summary>
        /// 結果コードを取得する。
        /// </summary>
        public int ResultCode { get; internal set; }

        /// <summary>
        /// メッセージを取得する。
        /// </summary>
        public string ResultMessage { get; internal set; }
    }

    /// <summary>
    /// 処理結果の種類。
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// 成功。
        /// </summary>
        Success = 0,

        /// <summary>
        /// 中断。
        /// </summary>
        Canceled = 1,

        /// <summary>
        /// 失敗。
        /// </summary>
        Error = 2,
    }
}
