/*
 * Runs one long task on a thread-pool thread while a progress screen is shown, then calls back on
 * the UI thread. Errors are not thrown to the caller. They are stored in LatestException, which
 * the completed callback can read. A Cancel during the run replaces any outcome with a
 * cancellation exception.
 */
namespace Obtato.DataExportTool.Models
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Obtato.DataExportTool.Exceptions;

    /// <summary>
    /// 進捗画面を表示している間に、時間のかかる処理を別スレッドで実行する
    /// </summary>
    internal class ProgressWorkerModel
    {
        /// <summary>
        /// 中断要求があったかどうか
        /// </summary>
        private volatile bool _IsCancel;

        /// <summary>
        /// インスタンス
        /// </summary>
        public static ProgressWorkerModel Instance { get; } = new ProgressWorkerModel();

        /// <summary>
        /// 最後の実行で発生した例外（中断した場合は OperationCanceledException）
        /// </summary>
        public Exception LatestException { get; private set; }

        /// <summary>
        /// 処理を別スレッドで実行し、終了後に完了処理を UI スレッドで呼び出す
        /// </summary>
        /// <param name="work">処理</param>
        /// <param name="completed">完了処理</param>
        public void Run(Action work, Action completed)
        {
            // Both values are reset at the start of each run. Because the instance is shared, a
            // run's result stays visible until the next Run starts.
            this._IsCancel = false;
            this.LatestException = null;
            var dispatcher = Application.Current.Dispatcher;

            Task.Run(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    this.LatestException = ex;
                }

                // Cancel does not stop work; it only marks the run. This check runs after work
                // finishes, so it overrides a success or any other exception.
                if (this._IsCancel)
                {
                    this.LatestException = ExceptionFactory.Create<OperationCanceledException>();
                }

                // 進捗画面の表示後に閉じられるよう、優先度を下げて呼び出す
                dispatcher.BeginInvoke(DispatcherPriority.Background, completed);
            });
        }

        /// <summary>
        /// 実行中の処理を中断扱いにする
        /// </summary>
        public void Cancel()
        {
            this._IsCancel = true;
        }
    }
}
