namespace Obtato.DataExportTool.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// ObtatoDrive上のファイルまたはフォルダ
    /// </summary>
    internal class ObtatoDriveItem
    {
        /// <summary>
        /// 名前
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ファイルID
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 子のファイルとフォルダ
        /// </summary>
        public List<ObtatoDriveItem> Children { get; set; }

        /// <summary>
        /// 親フォルダ（一覧取得したフォルダ直下は null）
        /// </summary>
        public ObtatoDriveItem Parent { get; private set; }

        /// <summary>
        /// 子孫に親の情報をセットする
        /// </summary>
        public void ApplyParentId()
        {
            foreach (var child in this.Children)
            {
                child.Parent = this;
                child.ApplyParentId();
            }
        }
    }
}
