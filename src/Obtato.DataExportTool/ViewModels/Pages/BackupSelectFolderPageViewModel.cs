/*
 * Lets the user pick a source folder for the backup, lists its top-level subfolders and tracks
 * which of them are ticked. Setting SelectedFolder writes the path to MainModel.TargetFolder and,
 * through UpdateSubFolderes, clears the list and starts a background scan. The scan's results are
 * added on the UI thread only if that folder is still the selected one. Each assignment to
 * SelectedItems turns the ticked FolderItem entries into MainModel.BackupFiles, stores their byte
 * total, formats it for display and re-evaluates the Next button. Next is enabled only for a
 * non-zero total, and OnNext refuses totals above 4 GB with a warning.
 */
namespace Obtato.DataExportTool.ViewModels.Pages
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Obtato.DataExportTool.Commands;
    using Obtato.DataExportTool.Loggers;
    using Obtato.DataExportTool.Logics;
    using Obtato.DataExportTool.Models;
    using Obtato.DataExportTool.Properties;

    /// <summary>
    /// バックアップフォルダ選択ページ ViewModel
    /// </summary>
    internal class BackupSelectFolderPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// 合計サイズ
        /// </summary>
        private string _TotalSizeSelectFolderes;

        /// <summary>
        /// 選択中のフォルダ
        /// </summary>
        private string _SelectedFolder;

        /// <summary>
        /// 選択中のサブフォルダ
        /// </summary>
        private IList _SelectedItems;

        /// <summary>
        /// 選択状態の合計サイズ
        /// </summary>
        private long SelectedTotalSize;

        /// <summary>
        /// フォルダ検索コマンド
        /// </summary>
        public DelegateCommand FolderBrowseCommand { get; }

        /// <summary>
        /// サブフォルダ
        /// </summary>
        public ObservableCollection<FolderItem> SubFolderes { get; }

        /// <summary>
        /// 合計サイズ
        /// </summary>
        public string TotalSizeSelectFolderes
        {
            get => _TotalSizeSelectFolderes;
            set => _ = this.RaisePropertyChangedIfSet(ref _TotalSizeSelectFolderes, value);
        }

        /// <summary>
        /// 選択したフォルダ
        /// </summary>
        public string SelectedFolder
        {
            get => _SelectedFolder;
            set
            {
                // UpdateSubFolderes is passed to the helper as its callback, so the subfolder list
                // is rebuilt from the new path.
                _ = this.RaisePropertyChangedIfSet(ref _SelectedFolder, value, nameof(this.SelectedFolder), this.UpdateSubFolderes);

                // The model is assigned from the backing field after the helper call, whatever the
                // helper returned.
                MainModel.Instance.TargetFolder = _SelectedFolder;
            }
        }

        /// <summary>
        /// 選択したフォルダ内のサブフォルダ
        /// </summary>
        public IList SelectedItems
        {
            get => _SelectedItems;
            set
            {
                _ = this.RaisePropertyChangedIfSet(ref _SelectedItems, value);

                // The assigned list itself is not read here. UpdateTargetFolderes rebuilds the
                // backup set from the IsSelected flags of SubFolderes, so any assignment refreshes
                // the total, even one of the same list.
                this.UpdateTargetFolderes();
            }
        }

        /// <summary>
        /// 生の選択値
        /// </summary>
        private IEnumerable<DirectoryInfo> RawSelectedItems
        {
            get
            {
                // Lazily yields the DirectoryInfo of each ticked entry. The query runs again on
                // every enumeration, so it reflects the flags at that moment.
                foreach (var folder in SubFolderes.Where(d => d.IsSelected))
                {
                    yield return folder.Info;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="viewModel">親ViewModel</param>
        /// <param name="backPage">遷移元</param>
        /// <param name="nextPage">遷移先</param>
        public BackupSelectFolderPageViewModel(MainViewModel viewModel, System.Windows.Controls.Page backPage, System.Windows.Controls.Page nextPage)
            : base(viewModel, backPage, nextPage)
        {
            FolderBrowseCommand = new DelegateCommand(this.FolderBrowse);
            // The collection must exist before SelectedFolder is set on the next line, because
            // that setter's callback clears it.
            SubFolderes = new ObservableCollection<FolderItem>();
            SelectedFolder = DefaultFolder;
            // Assigning a list here runs UpdateTargetFolderes, so SelectedTotalSize, the displayed
            // total and the Next state are computed during construction.
            SelectedItems = Enumerable.Empty<DirectoryInfo>().ToList();
            IsFocusedNext = true;
        }

        /// <summary>
        /// 次へボタンを押下できるかどうか
        /// </summary>
        /// <returns>True:押下可能 False:押下不可</returns>
        public override bool IsEnableNextButton()
        {
            // Zero covers both an empty selection and ticked folders whose files add up to 0
            // bytes; either one keeps Next disabled.
            return SelectedTotalSize > 0;
        }

        /// <summary>
        /// フォルダ検索を行います
        /// </summary>
        private void FolderBrowse()
        {
            // Opens at the current folder, or at DefaultFolder when none is set. Cancelling leaves
            // SelectedFolder unchanged.
            var folderDialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,  // フォルダ選択モード
                InitialDirectory = string.IsNullOrEmpty(SelectedFolder) ? DefaultFolder : SelectedFolder,
                Multiselect = false
            };

            if (folderDialog.ShowDialog(Application.Current.MainWindow) == CommonFileDialogResult.Ok)
            {
                this.SelectedFolder = folderDialog.FileName;
            }
        }

        /// <summary>
        /// 選択したフォルダのサブフォルダの情報を更新します
        /// </summary>
        private void UpdateSubFolderes()
        {
            // サブフォルダのリスト初期化
            SubFolderes.Clear();

            // An empty or missing path leaves the list empty and starts no scan.
            if (string.IsNullOrEmpty(SelectedFolder) || !Directory.Exists(SelectedFolder))
            {
                return;
            }

            // 非同期で実行（失敗した場合はログに残す）
            var addSubFolderes = (Action)this.AddSubFolderes;
            // Delegate BeginInvoke runs AddSubFolderes on a thread-pool thread, so listing a large
            // directory does not block the UI. The completion callback calls EndInvoke, which
            // rethrows any exception from the scan so that it is logged.
            addSubFolderes.BeginInvoke(result =>
            {
                try { addSubFolderes.EndInvoke(result); }
                catch (Exception ex) { Logger.Default.Error(MaintenanceCode.Backup, "サブフォルダの取得に失敗しました。", ex); }
            }, null);
        }

        /// <summary>
        /// サブフォルダのリストを追加します。
        /// </summary>
        private void AddSubFolderes()
        {
            // The path is captured once, so the scan and the later staleness check use the same
            // value even if SelectedFolder changes in the meantime.
            var selectedFolder = SelectedFolder;
            var dInfo = new DirectoryInfo(selectedFolder);
            List<DirectoryInfo> folders = new List<DirectoryInfo>();
            // Only direct children are listed. Any child whose full path matches an entry in
            // CommonUtil.ExcludeSubFolders is dropped.
            foreach (var folder in dInfo.GetDirectories("*", SearchOption.TopDirectoryOnly).Where(di => !this.IsExcludeDirectory(di.FullName)))
            {
                folders.Add(folder);
            }

            // SubFolderes is bound to the view, so it is filled on the UI thread.
            // Dispatcher.Invoke blocks the worker until this delegate finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // 読み込み中に別のフォルダが選択された場合は、そちらの読み込み結果だけを表示する
                if (selectedFolder != SelectedFolder)
                {
                    return;
                }

                // Cleared again because an earlier scan of the same path (for example after
                // switching A, B, then back to A) may already have filled the list.
                SubFolderes.Clear();
                foreach (var folder in folders)
                {
                    var item = new FolderItem(folder);

                    // 初期状態では製品名で始まるフォルダに予め✔を付けておく
                    if (Regex.IsMatch(folder.Name, "^(弥生|やよい)"))
                    {
                        // Folders whose names start with either prefix in the pattern are ticked
                        // by default; the others start unticked.
                        item.IsSelected = true;
                    }

                    SubFolderes.Add(item);
                }
            }));
        }

        /// <summary>
        /// Next ボタン（完了ボタン）押下時の処理
        /// </summary>
        /// <returns></returns>
        public override bool OnNext()
        {
            // 選択したフォルダの合計サイズが4GBを超過している場合は警告メッセージを表示して終了
            if (Is4GBOversize(this.SelectedTotalSize))
            {
                MessageModel.Instance.ShowWarningMessage(Resources.MSG010);
                // Returning false keeps the wizard on this page.
                return false;
            }

            return base.OnNext();
        }

        /// <summary>
        /// 除外するフォルダかどうか
        /// </summary>
        /// <param name="path">対象のパス</param>
        /// <returns>True:除外するフォルダ False:除外しないフォルダ</returns>
        private bool IsExcludeDirectory(string path)
        {
            // Both sides are trimmed of trailing separators and made absolute before the
            // case-insensitive comparison, so C:\Data\ and c:\data match. A relative exclude entry
            // is resolved against the process's current directory.
            string normalizedPath = Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            // 除外フォルダのリストを定義
            var excludeDirectories = CommonUtil.ExcludeSubFolders;

            // パスが除外リストにあるかどうかをチェック
            foreach (string excludePath in excludeDirectories)
            {
                // 各除外パスを正規化
                string normalizedExcludePath = Path.GetFullPath(excludePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

                // FullName の比較
                if (string.Equals(normalizedPath, normalizedExcludePath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;  // 除外フォルダに一致する場合は true を返す
                }
            }

            return false;  // 除外フォルダに一致しない場合は false を返す
        }

        /// <summary>
        /// ターゲットのフォルダを更新します。
        /// </summary>
        private void UpdateTargetFolderes()
        {
            // 選択されているフォルダーの情報を取得
            MainModel.Instance.BackupFiles = this.GetTargetFiles(this.RawSelectedItems).ToArray();

            // 合計サイズを算出
            this.SelectedTotalSize = MainModel.Instance.BackupFiles.Sum(fi => fi.Length);

            // サイズを表に出す
            this.TotalSizeSelectFolderes = FormatFileSize(this.SelectedTotalSize);

            // 選択状態が更新されたら次へボタンの押下状態を再計算する
            this.RaiseIsEnableNextButtonChanged();
        }

        /// <summary>
        /// ファイルサイズを適切な単位に変換する
        /// </summary>
        /// <param name="bytes">ファイルサイズ（バイト）</param>
        /// <returns>適切な単位に変換されたファイルサイズ文字列</returns>
        private static string FormatFileSize(long bytes)
        {
            // Picks the largest unit the value reaches and prints two decimals. 1,572,864 bytes is
            // at least 1,048,576, so it becomes 1.50 MB; 1,536 bytes gives 1.50 KB; anything under
            // 1,024, including 0, prints as whole Bytes.
            if (bytes >= 1073741824) // 1024 * 1024 * 1024
            {
                // The 1024.0 literal makes the division floating point, so the fraction is kept.
                return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
            }
            else if (bytes >= 1048576) // 1024 * 1024
            {
                return $"{bytes / (1024.0 * 1024):F2} MB";
            }
            else if (bytes >= 1024) // 1024
            {
                return $"{bytes / 1024.0:F2} KB";
            }
            else
            {
                return $"{bytes} Bytes";
            }
        }

        /// <summary>
        /// 4GB を超過しているかどうか
        /// </summary>
        /// <param name="bytes">ファイルサイズ</param>
        /// <returns>True:超過している False:超過していない</returns>
        private static bool Is4GBOversize(long bytes)
        {
            // The L suffix makes the product a long; in int arithmetic 4 * 1024 * 1024 * 1024
            // would overflow.
            const long fourGBInBytes = 4L * 1024 * 1024 * 1024; // 4GB をバイトで表現

            // The comparison is strictly greater, so a total of exactly 4,294,967,296 bytes is
            // still accepted.
            return bytes > fourGBInBytes;
        }
    }
}
