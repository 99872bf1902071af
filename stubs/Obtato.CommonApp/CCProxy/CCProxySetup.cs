// 代替実装（スタブ）: メーカーの Obtato.CommonApp（ObtatoDrive クライアント）はここでは入手できないため、
// 環境変数 OBTATO_DRIVE_FOLDER が指すローカルフォルダを ObtatoDrive として扱う。
namespace Obtato.CommonApp.CCProxy
{
    /// <summary>
    /// ObtatoDrive との通信の準備と後始末。
    /// </summary>
    public class CCProxySetup
    {
        /// <summary>
        /// 通信を準備する。
        /// </summary>
        public void Setup()
        {
            LocalDrive.IsSetup = true;
        }

        /// <summary>
        /// 通信を終了する。以降の操作はドライブを利用できない扱いになる。
        /// </summary>
        public void Teardown()
        {
            LocalDrive.IsSetup = false;
        }
    }
}
