/*
 * Holds one file to restore and the choice of what to do when the same relative path already
 * exists in the restore folder: overwrite, skip, or copy under a new name. The three flags act
 * like radio buttons. Setting one to true clears the others through their setters, each change
 * raises PropertyChanged, and skip is the starting choice. Execute copies the file according to
 * the flag that is set, and after a rename it exposes the name actually used.
 */
namespace Obtato.DataExportTool.Models
{
    using System.IO;

    /// <summary>
    /// 復元するファイルと、復元先に同じファイルがある場合の扱い（上書き/復元しない/名前を変えて復元）
    /// </summary>
    internal class ReplacementItem : BindableBase
    {
        /// <summary>
        /// 復元するファイル
        /// </summary>
        private readonly RelationalFileInfo _File;

        /// <summary>
        /// Backing fields for the three choices. Only _IsSkip starts true, and the setters keep at
        /// most one of them true.
        /// </summary>
        private bool _IsOverwrite;
        private bool _IsSkip = true;
        private bool _IsRename;

        /// <summary>
        /// 復元元のファイルパス
        /// </summary>
        public string SourceFilePath => this._File.Info.FullName;

        /// <summary>
        /// 復元先フォルダからの相対パス
        /// </summary>
        public string RelationalFilePath => this._File.RelationalPath;

        /// <summary>
        /// 復元先のファイルパス
        /// </summary>
        public string DestinationFilePath { get; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName => Path.GetFileName(this.DestinationFilePath);

        /// <summary>
        /// 名前を変えて復元した場合の新しいファイル名
        /// </summary>
        public string NewFileName { get; private set; }

        /// <summary>
        /// 名前を変えて復元した場合の新しいファイル
        /// </summary>
        public FileInfo NewFileInfo { get; private set; }

        /// <summary>
        /// 上書きするかどうか
        /// </summary>
        public bool IsOverwrite
        {
            get => _IsOverwrite;
            set
            {
                // The other flags are cleared only when the value really changed to true, which
                // stops the setters from recursing. For example, IsSkip = false stores false, and
                // its own setter goes no further. Setting a flag to false can leave all three
                // false, and Execute then copies nothing, just as for skip.
                if (this.RaisePropertyChangedIfSet(ref _IsOverwrite, value) && value)
                {
                    this.IsSkip = false;
                    this.IsRename = false;
                }
            }
        }

        /// <summary>
        /// 復元しないかどうか
        /// </summary>
        public bool IsSkip
        {
            get => _IsSkip;
            set
            {
                if (this.RaisePropertyChangedIfSet(ref _IsSkip, value) && value)
                {
                    this.IsOverwrite = false;
                    this.IsRename = false;
                }
            }
        }

        /// <summary>
        /// 名前を変えて復元するかどうか
        /// </summary>
        public bool IsRename
        {
            get => _IsRename;
            set
            {
                if (this.RaisePropertyChangedIfSet(ref _IsRename, value) && value)
                {
                    this.IsOverwrite = false;
                    this.IsSkip = false;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="restoreFolder">復元先フォルダ</param>
        /// <param name="file">復元するファイル</param>
        public ReplacementItem(string restoreFolder, RelationalFileInfo file)
        {
            this._File = file;
            this.DestinationFilePath = Path.Combine(restoreFolder, file.RelationalPath);
        }

        /// <summary>
        /// 上書きに設定する
        /// </summary>
        public void SetIsOverwrite() => this.IsOverwrite = true;

        /// <summary>
        /// 復元しないに設定する
        /// </summary>
        public void SetIsSkip() => this.IsSkip = true;

        /// <summary>
        /// 名前を変えて復元に設定する
        /// </summary>
        public void SetIsRename() => this.IsRename = true;

        /// <summary>
        /// 設定した扱いでファイルを復元先にコピーする
        /// </summary>
        public void Execute()
        {
            if (this.IsOverwrite)
            {
                // The destination folder must already exist, because File.Copy does not create
                // folders. An existing file at the destination is replaced.
                File.Copy(this.SourceFilePath, this.DestinationFilePath, true);
            }
            else if (this.IsRename)
            {
                // The free path is chosen at execute time, so NewFileInfo and NewFileName stay
                // null until a rename has run.
                this.NewFileInfo = new FileInfo(this.GetFreeFilePath());
                this.NewFileName = this.NewFileInfo.Name;
                // Copying without overwrite throws IOException if a file appears at the chosen
                // path between the existence check and the copy.
                File.Copy(this.SourceFilePath, this.NewFileInfo.FullName);
            }
        }

        /// <summary>
        /// 復元先フォルダで使われていない「名前 (番号).拡張子」のパスを取得する
        /// </summary>
        /// <returns>新しいファイルパス</returns>
        private string GetFreeFilePath()
        {
            string folder = Path.GetDirectoryName(this.DestinationFilePath);
            string name = Path.GetFileNameWithoutExtension(this.DestinationFilePath);
            string extension = Path.GetExtension(this.DestinationFilePath);

            // Numbering starts at 2. For report.txt the candidates are report (2).txt, report
            // (3).txt and so on, and the first one not present is returned. A name without an
            // extension gives README (2). The loop has no upper bound.
            for (int number = 2; ; number++)
            {
                string path = Path.Combine(folder, $"{name} ({number}){extension}");
                if (!File.Exists(path))
                {
                    return path;
                }
            }
        }
    }
}
