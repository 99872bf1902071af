/*
 * Writes a base folder path into a log4net pattern. It writes the current user's Personal folder
 * when one exists. Otherwise it writes the common application data folder, but only when the
 * process runs as LocalSystem. In any other case, or on any exception, it writes nothing.
 */
using log4net.Util;

using System;
using System.IO;
using System.Security.Principal;

namespace Obtato.DataExportTool.Loggers
{
    /// <summary>
    /// マイドキュメントフォルダのパスを返すロガーのパス設定。
    /// </summary>
    public class MyDocumentFolderPatternConverter : PatternConverter
    {
        /// <summary>
        /// 変換を実行する。
        /// </summary>
        /// <param name="writer">出力先。</param>
        /// <param name="state">分析結果。使用しない。</param>
        protected override void Convert(TextWriter writer, object state)
        {
            // マイドキュメントが取得できる場合は利用する
            string documentPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // GetFolderPath returns an empty string when the folder does not exist, and that case
            // falls through to the account check.
            if (!string.IsNullOrEmpty(documentPath))
            {
                writer.Write(documentPath);
                return;
            }

            // マイドキュメントが取得できない場合は実行アカウントを確認する
            try
            {
                var winId = WindowsIdentity.GetCurrent();
                // Any account other than LocalSystem that has no Personal folder gets nothing
                // written, which leaves this part of the pattern empty.
                if (winId != null && winId.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                {
                    // SYSTEMアカウントで実行されている場合は共通アプリケーションデータのパスを返す
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    writer.Write(path);
                }
            }
            catch
            {
                // ロガーの設定で例外になることを防ぐ
            }
        }
    }
}
