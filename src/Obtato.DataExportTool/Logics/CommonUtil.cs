using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace Obtato.DataExportTool.Logics
{
    /// <summary>
    /// 共通の設定値と処理。
    /// </summary>
    internal static class CommonUtil
    {
        /// <summary>
        /// 作成するZIPファイルの名前を取得する（作成日時を含めるため、呼び出すごとに新しい名前になる）。
        /// </summary>
        public static string ZipFileName => $"PC移行データ_{DateTime.Now:yyyyMMddHHmmss}.zip";

        /// <summary>
        /// バックアップ対象の既定のフォルダ（マイドキュメント）を取得する。
        /// </summary>
        public static string DefaultBackupFolder => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// 復元するZIPファイルを選択する既定のフォルダ（バックアップの既定の保存先と同じ）を取得する。
        /// </summary>
        public static string DefaultRestoreFolder => DefaultBackupFolder;

        /// <summary>
        /// サブフォルダの一覧から除外するフォルダ（マイドキュメント内の互換用のリンク）を取得する。
        /// </summary>
        public static IEnumerable<string> ExcludeSubFolders =>
            new[] { "My Music", "My Pictures", "My Videos" }.Select(d => Path.Combine(DefaultBackupFolder, d));

        /// <summary>
        /// フォルダ以下のファイルをすべて取得する。
        /// </summary>
        /// <param name="folder">対象のフォルダ。</param>
        /// <returns>ファイルの一覧。</returns>
        public static IEnumerable<FileInfo> GetTargetFiles(DirectoryInfo folder) => folder.EnumerateFiles("*", SearchOption.AllDirectories);

        /// <summary>
        /// 複数のフォルダ以下のファイルをすべて取得する。
        /// </summary>
        /// <param name="folders">対象のフォルダ。</param>
        /// <returns>ファイルの一覧。</returns>
        public static IEnumerable<FileInfo> GetTargetFiles(IEnumerable<DirectoryInfo> folders) => folders.SelectMany(GetTargetFiles);

        /// <summary>
        /// ネットワークに接続されているかどうかをOSに問い合わせる。
        /// </summary>
        /// <returns>接続されている場合は真、それ以外は偽。</returns>
        public static bool IsOnline() => NetworkInterface.GetIsNetworkAvailable();
    }
}
