namespace Obtato.DataExportTool.Models
{
    /// <summary>
    /// ObtatoDrive上の移行用データ
    /// </summary>
    internal class MigrationItem
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// ObtatoDrive上のフォルダ
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// ファイルID
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// ルートID（一覧取得したフォルダ直下のファイルは0）
        /// </summary>
        public long RootId { get; set; }
    }
}
