namespace Obtato.DataExportTool.Models
{
    using System.IO;

    /// <summary>
    /// 基準フォルダからの相対パスを持つファイル情報
    /// </summary>
    internal class RelationalFileInfo
    {
        /// <summary>
        /// ファイル情報
        /// </summary>
        public FileInfo Info { get; }

        /// <summary>
        /// 基準フォルダからの相対パス
        /// </summary>
        public string RelationalPath { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="info">ファイル情報</param>
        /// <param name="baseFolder">基準フォルダ</param>
        public RelationalFileInfo(FileInfo info, string baseFolder)
        {
            this.Info = info;
            this.RelationalPath = info.FullName
                .Substring(baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length)
                .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// 指定したフォルダの同じ相対パスにファイルが存在するかどうか
        /// </summary>
        /// <param name="folder">対象のフォルダ</param>
        /// <returns>True:存在する False:存在しない</returns>
        public bool IsExistsTarget(string folder) => File.Exists(Path.Combine(folder, this.RelationalPath));
    }
}
