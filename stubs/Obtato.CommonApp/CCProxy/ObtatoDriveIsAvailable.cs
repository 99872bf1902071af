// 代替実装（スタブ）: メーカーの Obtato.CommonApp（ObtatoDrive クライアント）はここでは入手できないため、
// 環境変数 OBTATO_DRIVE_FOLDER が指すローカルフォルダを ObtatoDrive として扱う。
namespace Obtato.CommonApp.CCProxy
{
    /// <summary>
    /// ObtatoDrive の利用可否の確認。
    /// </summary>
    public class ObtatoDriveIsAvailable
    {
        /// <summary>
        /// 利用可否を確認する。
        /// </summary>
        /// <returns>確認結果。</returns>
        public ObtatoDriveIsAvailableResult Execute()
        {
            return new ObtatoDriveIsAvailableResult { IsAvailable = LocalDrive.IsAvailable };
        }
    }

    /// <summary>
    /// ObtatoDrive の利用可否の確認結果。
    /// </summary>
    public class ObtatoDriveIsAvailableResult
    {
        /// <summary>
        /// 利用できるか示す値を取得する。
        /// </summary>
        public bool IsAvailable { get; internal set; }
    }
}
