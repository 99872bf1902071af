/*
 * Backs the first page, where the user picks backup or restore. The choice is stored in
 * MainModel.Instance.IsBackupMode rather than in this class. NextPage reads that value to return
 * either the backup page or the restore page given to the constructor. BackupCommand and
 * RestoreCommand set the mode and then run the parent's NextCommand, so one click both makes the
 * choice and moves on.
 */
namespace Obtato.DataExportTool.ViewModels.Pages
{
    using Obtato.DataExportTool.Commands;
    using Obtato.DataExportTool.Models;

    /// <summary>
    /// 開始ページ ViewModel
    /// </summary>
    internal class StartPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// バックアップ選択ページ
        /// </summary>
        private readonly System.Windows.Controls.Page BackupPage;

        /// <summary>
        /// 復元選択ページ
        /// </summary>
        private readonly System.Windows.Controls.Page RestorePage;

        /// <summary>
        /// バックアップ/復元モードの切り替えを行う
        /// </summary>
        public bool? IsBackupMode
        {
            get => MainModel.Instance.IsBackupMode;
            set
            {
                // A null from the binding is ignored, and an equal value causes no write and no
                // notification; the getter wraps a plain bool, so it never returns null itself.
                if (value != null && IsBackupMode != value)
                {
                    MainModel.Instance.IsBackupMode = (bool)value;
                    this.OnPropertyChanged(nameof(this.IsBackupMode));
                }
            }
        }

        /// <summary>
        /// バックアップ遷移コマンド
        /// </summary>
        public DelegateCommand BackupCommand { get; }

        /// <summary>
        /// 復元遷移コマンド
        /// </summary>
        public DelegateCommand RestoreCommand { get; }

        /// <summary>
        /// 次へボタンを非表示にする
        /// </summary>
        public override bool IsShowNextButton => false;

        /// <summary>
        /// 戻るボタンを非表示にする
        /// </summary>
        public override bool IsShowBackButton => false;

        /// <summary>
        /// モードによって次へ遷移するページを切り替える
        /// </summary>
        public override System.Windows.Controls.Page NextPage
        {
            get
            {
                // Any value other than true selects RestorePage; for example, IsBackupMode false
                // gives RestorePage and true gives BackupPage.
                return this.IsBackupMode != true ? this.RestorePage : this.BackupPage;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="viewModel">親ViewModel</param>
        /// <param name="backupPage">バックアップ選択ページ</param>
        /// <param name="restorePage">データ復元選択ページ</param>
        public StartPageViewModel(MainViewModel viewModel, System.Windows.Controls.Page backupPage, System.Windows.Controls.Page restorePage)
            : base(viewModel, null, null)
        {
            BackupPage = backupPage;
            RestorePage = restorePage;
            BackupCommand = new DelegateCommand(this.ExecuteBackup);
            RestoreCommand = new DelegateCommand(this.ExecuteRestore);
        }

        /// <summary>
        /// 再描画処理
        /// </summary>
        public override void Refresh()
        {
            this.OnPropertyChanged(nameof(this.IsBackupMode));
        }

        /// <summary>
        /// バックアップコマンド実行
        /// </summary>
        private void ExecuteBackup()
        {
            // The mode is set before NextCommand runs so that NextPage, which reads the mode,
            // already points at the backup page.
            this.IsBackupMode = true;

            this.ParentViewModel.NextCommand.Execute(null);
        }

        /// <summary>
        /// 復元コマンド実行
        /// </summary>
        private void ExecuteRestore()
        {
            // Uses the same order as ExecuteBackup: with the mode set to false, NextPage yields
            // RestorePage when NextCommand runs.
            this.IsBackupMode = false;

            this.ParentViewModel.NextCommand.Execute(null);
        }
    }
}
