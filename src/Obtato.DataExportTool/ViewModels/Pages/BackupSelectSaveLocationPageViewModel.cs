/*
 * Lets the user choose where the backup is saved: either a local folder picked through a dialog,
 * or the cloud drive when MainModel reports it available. SelectedFolder and UseObtatoDrive both
 * write through to MainModel and re-evaluate the Next button when set. Refresh checks cloud
 * availability and enables or disables that option and its message accordingly. The first Refresh
 * preselects the drive if it is available. Later calls only clear the choice once the drive
 * becomes unavailable.
 */
namespace Obtato.DataExportTool.ViewModels.Pages
{
    using System;
    using System.IO;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Obtato.DataExportTool.Commands;
    using Obtato.DataExportTool.Logics;
    using Obtato.DataExportTool.Models;

    /// <summary>
    /// バックアップ保存場所選択ページ ViewModel
    /// </summary>
    internal class BackupSelectSaveLocationPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Stays false until InitializeObtatoDriveStatus has run once. After that, availability no
        /// longer switches the cloud option on by itself.
        /// </summary>
        private bool IsFirstInitialize;

        /// <summary>
        /// 保存先フォルダ
        /// </summary>
        private string _SelectedFolder;

        /// <summary>
        /// クラウドドライブを使用するかどうか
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
        public string SelectedFolder
        {
            get => _SelectedFolder;
            set
            {
                _ = this.RaisePropertyChangedIfSet(ref _SelectedFolder, value, nameof(this.SelectedFolder), this.RaiseIsEnableNextButtonChanged);

                // モデルにも反映
                MainModel.Instance.SelectedBackupFolder = _SelectedFolder;
            }
        }

        /// <summary>
        /// クラウドドライブを使用するかどうか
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
        /// コンストラクタ
        /// </summary>
        /// <param name="viewModel">親ViewModel</param>
        /// <param name="backPage">遷移元</param>
        /// <param name="nextPage">遷移先</param>
        public BackupSelectSaveLocationPageViewModel(MainViewModel viewModel, System.Windows.Controls.Page backPage, System.Windows.Controls.Page nextPage)
            : base(viewModel, backPage, nextPage)
        {
            FolderBrowseCommand = new DelegateCommand(this.FolderBrowse);
            // Starts at DefaultFolder. Next is enabled only if that directory exists or the drive
            // is chosen.
            SelectedFolder = DefaultFolder;
            IsFocusedNext = true;
        }

        /// <summary>
        /// 次へボタンを押下できるかどうか
        /// </summary>
        /// <returns>True:押下可能 False:押下不可</returns>
        public override bool IsEnableNextButton()
        {
            // クラウドドライブを使用する場合はボタン押下可能
            if (UseObtatoDrive.GetValueOrDefault())
            {
                // When the drive is chosen, the local folder does not matter, even if it does not
                // exist.
                return true;
            }

            // 有効なフォルダが選択されている場合のみ押下可能とする
            return !string.IsNullOrEmpty(SelectedFolder) && Directory.Exists(SelectedFolder);
        }

        /// <summary>
        /// 再描画処理
        /// </summary>
        public override void Refresh()
        {
            this.InitializeObtatoDriveStatus();
        }

        /// <summary>
        /// クラウドドライブの利用状況を画面に反映する
        /// </summary>
        private void InitializeObtatoDriveStatus()
        {
            try
            {
                // The wait cursor covers the availability check. The finally block restores the
                // normal cursor even if the check throws.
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
                    // result is applied: a drive the user unchecked is not re-checked, and a
                    // checked drive is cleared when it stops being available.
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
        /// フォルダ検索を行います
        /// </summary>
        private void FolderBrowse()
        {
            // Opens at the current folder or at DefaultFolder. A cancelled dialog changes nothing;
            // a chosen path goes through the setter, so the model and the Next state update.
            var folderDialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,  // フォルダ選択モード
                InitialDirectory = string.IsNullOrEmpty(SelectedFolder) ? DefaultFolder : SelectedFolder,
                Multiselect = false
            };

            if (folderDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == CommonFileDialogResult.Ok)
            {
                this.SelectedFolder = folderDialog.FileName;
            }
        }
    }
}
