/*
 * Lets the user choose the restore source: either a local ZIP file picked through a dialog, or
 * migration files on the cloud drive. SelectedZip and UseObtatoDrive write through to MainModel
 * and re-evaluate the Next button when set. Refresh applies cloud availability and preselects the
 * drive only on its first call. When the drive is chosen, OnNext checks connectivity, refreshes
 * MainModel.MigrationFiles and warns if none exist. NextPage then routes to the file selection
 * page if there is more than one file, and to the regular next page otherwise.
 */
namespace Obtato.DataExportTool.ViewModels.Pages
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Obtato.DataExportTool.Commands;
    using Obtato.DataExportTool.Logics;
    using Obtato.DataExportTool.Models;
    using Obtato.DataExportTool.Properties;

    /// <summary>
    /// 復元バックアップデータ選択ページ ViewModel
    /// </summary>
    internal class RestoreSelectDataPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// 初期化済みかどうか
        /// </summary>
        private bool IsFirstInitialize;

        /// <summary>
        /// ファイル選択ページ
        /// </summary>
        private System.Windows.Controls.Page FileSelectPage;

        /// <summary>
        /// 選択した Zip ファイル/復元元フォルダ
        /// </summary>
        private string _SelectedZip;

        /// <summary>
        /// クラウドドライブから取得するかどうか
        /// </summary>
        private bool? _UseObtatoDrive;

        /// <summary>
        /// クラウドドライブが有効かどうか
        /// </summary>
        private bool _IsEnableObtatoDrive = false;

        /// <summary>
        /// クラウドドライブメッセージ
        /// </summary>
        private string _ObtatoDriveMessage;

        /// <summary>
        /// フォルダ検索コマンド
        /// </summary>
        public DelegateCommand FolderBrowseCommand { get; }

        /// <summary>
        /// バックアップの保存場所
        /// </summary>
        public string SelectedZip
        {
            get => _SelectedZip;
            set
            {
                _ = this.RaisePropertyChangedIfSet(ref _SelectedZip, value, nameof(this.SelectedZip), this.RaiseIsEnableNextButtonChanged);

                // モデルにも反映
                MainModel.Instance.SelectedLocalZipFile = _SelectedZip;
            }
        }

        /// <summary>
        /// クラウドドライブから取得するかどうか
        /// </summary>
        public bool? UseObtatoDrive
        {
            get => _UseObtatoDrive;
            set
            {
                _ = this.RaisePropertyChangedIfSet(ref _UseObtatoDrive, value, nameof(this.UseObtatoDrive), this.RaiseIsEnableNextButtonChanged);

                // A null choice is stored in the model as false.
                MainModel.Instance.UseObtatoDrive = _UseObtatoDrive.GetValueOrDefault();
            }
        }

        /// <summary>
        /// クラウドドライブが有効かどうか
        /// </summary>
        public bool IsEnableObtatoDrive
        {
            get => _IsEnableObtatoDrive;
            set => _ = this.RaisePropertyChangedIfSet(ref _IsEnableObtatoDrive, value);
        }

        /// <summary>
        /// クラウドドライブメッセージ
        /// </summary>
        public string ObtatoDriveMessage
        {
            get => _ObtatoDriveMessage;
            set => _ = this.RaisePropertyChangedIfSet(ref _ObtatoDriveMessage, value);
        }

        /// <summary>
        /// クラウドドライブを使用するかどうかで次へ移るページが変化する
        /// </summary>
        public override System.Windows.Controls.Page NextPage
        {
            get
            {
                // With exactly one migration file, or when a local ZIP is used, the selection page
                // is skipped and base.NextPage is returned. OnNext refreshes MigrationFiles when
                // the drive is chosen.
                if (UseObtatoDrive == true && MainModel.Instance.MigrationFiles.Count > 1)
                {
                    return FileSelectPage;
                }
                else
                {
                    return base.NextPage;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="viewModel">親ViewModel</param>
        /// <param name="backPage">遷移元</param>
        /// <param name="nextPage">遷移先</param>
        public RestoreSelectDataPageViewModel(MainViewModel viewModel, System.Windows.Controls.Page backPage, System.Windows.Controls.Page fileSelectPage, System.Windows.Controls.Page nextPage)
            : base(viewModel, backPage, nextPage)
        {
            // Kept apart from the base class's next page so that NextPage can choose between the
            // two.
            FileSelectPage = fileSelectPage;
            FolderBrowseCommand = new DelegateCommand(this.FileBrowse);
            // The initial value is CommonUtil.DefaultRestoreFolder. If that path is a directory,
            // File.Exists returns false for it, so Next stays disabled until a ZIP file is chosen
            // or the drive is selected.
            SelectedZip = CommonUtil.DefaultRestoreFolder;
            IsFocusedNext = true;
        }

        /// <summary>
        /// 次へボタンを押下できるかどうか
        /// </summary>
        /// <returns>True:押下可能 False:押下不可</returns>
        public override bool IsEnableNextButton()
        {
            // クラウドドライブから取得の場合はボタン押下可能
            if (UseObtatoDrive.GetValueOrDefault())
            {
                // The drive option needs no local file; its checks happen in OnNext.
                return true;
            }

            // 選択した Zip ファイルが存在する場合のみ押下可能とする
            return !string.IsNullOrEmpty(SelectedZip) && File.Exists(SelectedZip);
        }

        /// <summary>
        /// 再描画処理
        /// </summary>
        public override void Refresh()
        {
            this.InitializeObtatoDriveStatus();
        }

        /// <summary>
        /// Next ボタン（完了ボタン）押下時の処理
        /// </summary>
        /// <returns></returns>
        public override bool OnNext()
        {
            // クラウドドライブの場合は、移行ファイルが取得できることを確認する
            if (!UseObtatoDrive.GetValueOrDefault())
            {
                // For a local ZIP, no checks are added beyond the base handling.
                return base.OnNext();
            }

            try
            {
                // The wait cursor covers the online check and the refresh. The finally block
                // restores it on every return path.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                if (!CommonUtil.IsOnline())
                {
                    // ネットに接続していなければ警告して終了
                    MessageModel.Instance.ShowWarningMessage(Resources.MSG009);

                    // When offline, the user is warned and the page stays, without refreshing the
                    // file list.
                    return false;
                }

                // 非同期で更新しているため、遷移直前に更新して最新の情報を取得しておく
                MainModel.Instance.RefreshMigrationFiles();

                var files = MainModel.Instance.MigrationFiles;

                // A null or empty list after the refresh means there is nothing to restore, so the
                // user is warned and the page stays.
                if (files == null || !files.Any())
                {
                    MessageModel.Instance.ShowWarningMessage(Resources.MSG008);
                    return false;
                }

                // NextPage then chooses between the file selection page and the regular next page.
                return true;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// クラウドドライブの利用状況を画面に反映する
        /// </summary>
        private void InitializeObtatoDriveStatus()
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // クラウドドライブが使用できるかどうか
                var isEnable = MainModel.Instance.IsObtatoDriveIsAvailable();

                // 使用可否をセットする
                this.IsEnableObtatoDrive = isEnable;

                // 初期化時は現在のログイン状態を選択として格納する
                // ※ログイン状態から再表示では、自動で設定は行わない（未ログインになった場合は選択を外す）
                if (!this.IsFirstInitialize || !isEnable)
                {
                    // On the first call the choice follows availability. After that only a false
                    // result is applied, so an unchecked drive stays unchecked and a checked one
                    // is cleared when it becomes unavailable.
                    this.UseObtatoDrive = isEnable;
                }

                // 無効の場合はメッセージを表示する
                this.ObtatoDriveMessage = isEnable ? string.Empty : $"未ログインのため選択できません。";

                // 初期化することを表す
                this.IsFirstInitialize = true;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// ファイル検索を行います
        /// </summary>
        private void FileBrowse()
        {
            // Opens in the selected file's directory only if that file exists. Otherwise it falls
            // back to DefaultRestoreFolder, so a stale path or a folder path starts from the
            // default.
            var fileDialog = new CommonOpenFileDialog
            {
                IsFolderPicker = false,  // ファイル選択モード
                InitialDirectory = string.IsNullOrEmpty(SelectedZip) || !File.Exists(SelectedZip)
                    ? CommonUtil.DefaultRestoreFolder
                    : Path.GetDirectoryName(SelectedZip),
                Multiselect = false
            };

            // Zipファイルのみ
            fileDialog.Filters.Add(new CommonFileDialogFilter("ZIPファイル", "*.zip"));

            if (fileDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == CommonFileDialogResult.Ok)
            {
                // Goes through the setter, so the model path and the Next state update.
                this.SelectedZip = fileDialog.FileName;
            }
        }
    }
}
