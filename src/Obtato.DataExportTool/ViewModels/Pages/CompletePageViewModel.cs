/*
 * Backs the final page. It shows only the Complete button, picks the backup or restore completion
 * message from MainModel's mode, and exposes the folder where the backup was placed. Its
 * properties read MainModel.Instance on every get and store nothing. For that reason Refresh,
 * which the base class runs when the page loads, raises change notifications for each of them.
 */
namespace Obtato.DataExportTool.ViewModels.Pages
{
    using System.IO;
    using Obtato.DataExportTool.Models;

    /// <summary>
    /// 完了ページ ViewModel
    /// </summary>
    internal class CompletePageViewModel : BasePageViewModel
    {
        /// <summary>
        /// バックアップ/復元モード
        /// </summary>
        public bool IsBackupMode => MainModel.Instance.IsBackupMode;

        /// <summary>
        /// クラウドドライブから取得するかどうか
        /// </summary>
        public bool UseObtatoDrive => MainModel.Instance.UseObtatoDrive;

        /// <summary>
        /// 完了メッセージ
        /// </summary>
        public string CompleteMessage =>
            this.IsBackupMode ? Properties.Resources.BackupComplete : Properties.Resources.RestoreComplete;

        /// <summary>
        /// 次へボタンを非表示にする
        /// </summary>
        public override bool IsShowNextButton => false;

        /// <summary>
        /// 戻るボタンを非表示にする
        /// </summary>
        public override bool IsShowBackButton => false;

        /// <summary>
        /// 実行ボタンを非表示にする
        /// </summary>
        public override bool IsShowExecuteButton => false;

        /// <summary>
        /// 完了ボタンを表示する
        /// </summary>
        public override bool IsShowCompleteButton => true;

        /// <summary>
        /// バックアップファイル保存先
        /// </summary>
        public string BackupFolder => MainModel.Instance.UseObtatoDrive
            ? MainModel.Instance.GetObtatoDriveBackupFolder()
            : Path.GetDirectoryName(MainModel.Instance.ResultBackupFilePath);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="viewModel">親ViewModel</param>
        public CompletePageViewModel(MainViewModel viewModel)
            : base(viewModel, null, null)
        {
            // Makes the base OnChangeLoaded focus the parent's Complete button on load; the back
            // and next pages are null because this page offers neither.
            IsFocusedComplete = true;
        }

        /// <summary>
        /// 再描画処理
        /// </summary>
        public override void Refresh()
        {
            // All four are raised because CompleteMessage and BackupFolder are derived from mode
            // and drive settings that may have changed since construction.
            this.OnPropertyChanged(nameof(this.IsBackupMode));
            this.OnPropertyChanged(nameof(this.UseObtatoDrive));
            this.OnPropertyChanged(nameof(this.CompleteMessage));
            this.OnPropertyChanged(nameof(this.BackupFolder));
        }
    }
}
