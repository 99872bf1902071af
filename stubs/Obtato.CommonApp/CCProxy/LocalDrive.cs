// 代替実装（スタブ）: メーカーの Obtato.CommonApp（ObtatoDrive クライアント）はここでは入手できないため、
// 環境変数 OBTATO_DRIVE_FOLDER が指すローカルフォルダを ObtatoDrive として扱う。
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obtato.CommonApp.CCProxy
{
    /// <summary>
    /// ObtatoDrive として扱うローカルフォルダ。
    /// </summary>
    internal static class LocalDrive
    {
        /// <summary>
        /// ドライブのフォルダを指定する環境変数の名前。
        /// </summary>
        private const string SettingName = "OBTATO_DRIVE_FOLDER";

        /// <summary>
        /// セットアップ済みか示す値を取得または設定する。
        /// </summary>
        public static bool IsSetup { get; set; }

        /// <summary>
        /// ドライブを利用できるか示す値を取得する（セットアップ済みで、設定したフォルダが存在する場合）。
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(SettingName);
                return IsSetup && !string.IsNullOrEmpty(root) && Directory.Exists(root);
            }
        }

        /// <summary>
        /// ドライブのフォルダを取得する。
        /// </summary>
        /// <returns>ドライブのフォルダの絶対パス。</returns>
        /// <exception cref="InvalidOperationException">ドライブを利用できない場合。</exception>
        public static string GetRootFolder()
        {
            if (!IsAvailable)
            {
                throw new InvalidOperationException("ObtatoDrive を利用できません。");
            }

            return Path.GetFullPath(Environment.GetEnvironmentVariable(SettingName)).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// ドライブ内のパスから、一覧取得とダウンロードの間で変わらない8桁以下のIDを求める。
        /// </summary>
        /// <param name="fullPath">ドライブ内のファイルまたはフォルダの絶対パス。</param>
        /// <returns>1 以上のID。</returns>
        public static long GetId(string fullPath)
        {
            string relativePath = fullPath.Substring(GetRootFolder().Length);
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(relativePath));
                return (BitConverter.ToInt64(hash, 0) & long.MaxValue) % 99999999 + 1;
            }
        }
    }
}
