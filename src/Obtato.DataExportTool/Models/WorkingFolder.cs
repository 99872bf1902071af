/*
 * Creates a uniquely named folder under the system temp path when constructed, and deletes it with
 * all its contents on Dispose, so temporary work can be wrapped in a using block.
 */
namespace Obtato.DataExportTool.Models
{
    using System;
    using System.IO;

    /// <summary>
    /// 一時作業用のフォルダ。破棄時に中身ごと削除する。
    /// </summary>
    internal class WorkingFolder : IDisposable
    {
        /// <summary>
        /// 作業フォルダ
        /// </summary>
        public DirectoryInfo TempFolder { get; }

        /// <summary>
        /// 一時フォルダの下に新しい作業フォルダを作成する
        /// </summary>
        public WorkingFolder()
        {
            this.TempFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Obtato.DataExportTool_" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// 作業フォルダを中身ごと削除する
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Refresh updates the cached Exists value, so a folder that was already removed is
                // skipped. Any delete error, such as a file still open, is swallowed.
                this.TempFolder.Refresh();
                if (this.TempFolder.Exists)
                {
                    this.TempFolder.Delete(true);
                }
            }
            catch
            {
                // 削除できなくても処理は続行する
            }
        }
    }
}
