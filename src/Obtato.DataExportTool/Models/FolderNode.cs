/*
 * One node of a name tree built from relative file paths. Each node holds a name and an ordered
 * list of children. GetOrAddChild lets a caller walk a path one segment at a time, creating any
 * missing nodes on the way.
 */
namespace Obtato.DataExportTool.Models
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// バックアップ対象のフォルダ階層の項目（フォルダまたはファイル）
    /// </summary>
    internal class FolderNode
    {
        /// <summary>
        /// 名前
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 子の項目
        /// </summary>
        public List<FolderNode> Children { get; } = new List<FolderNode>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">名前</param>
        public FolderNode(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// 指定した名前の子の項目を取得する。ない場合は追加する。
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns>子の項目</returns>
        public FolderNode GetOrAddChild(string name)
        {
            // The lookup is a linear, case-sensitive match, so "A" and "a" become separate
            // children, and the first match wins.
            var child = this.Children.FirstOrDefault(d => d.Name == name);
            if (child == null)
            {
                child = new FolderNode(name);
                this.Children.Add(child);
            }

            return child;
        }
    }
}
