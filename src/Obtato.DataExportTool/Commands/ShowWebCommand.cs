/*
 * Opens a URL in the default browser through the shell, then refuses repeat runs for about three
 * seconds. Execute stamps ExecutingTime, notifies bound controls on the UI dispatcher, and starts
 * a background wait that notifies again once the lock-out ends, so buttons re-enable. Failures are
 * logged with the maintenance code and message from the second constructor; with the first
 * constructor those stay at their defaults.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Obtato.DataExportTool.Loggers;

namespace Obtato.DataExportTool.Commands
{
	/// <summary>
	/// Webページ表示用コマンド
	/// </summary>
	public class ShowWebCommand : ICommand
	{

		#region - Private Consts -
		/// <summary>
		/// Lock-out period after each launch, used by CanExecute and by the background wait.
		/// </summary>
		private static readonly TimeSpan Duration = new TimeSpan(0, 0, 3);
		#endregion

		#region - Private Variable -
		private readonly string WebUrl;
		private MaintenanceCode MCode;
		private string ErrMessage;

		// コマンド実行タイミング制御用変数
		private DateTimeOffset ExecutingTime;
		#endregion

		#region - Constructor -
		/// <summary>
		/// インスタンスを初期化する
		/// </summary>
		/// <param name="url">ヘルプページURL</param>
		public ShowWebCommand(string url)
		{
			// Only null is rejected here; an empty or malformed URL fails later in new Uri inside
			// Execute and is logged by its catch.
			this.WebUrl = url ?? throw new ArgumentNullException(nameof(url), "Web URL cannot be null or empty.");
		}

		/// <summary>
		/// インスタンスを初期化する
		/// </summary>
		/// <param name="url">ヘルプページURL</param>
		/// <param name="mCode">実行失敗時のログ出力時のメンテナンスコード</param>
		/// <param name="errMessage">実行失敗時のログ出力時のメッセージ</param>
		public ShowWebCommand(string url, MaintenanceCode mCode, string errMessage) : this(url)
		{
			MCode = mCode;
			ErrMessage = errMessage;
		}
		#endregion

		#region - Public Methods (ICommand implementations) -

		/// <summary>
		/// Webサイトを表示する
		/// </summary>
		public void Execute()
		{
			Execute(null);
		}

		/// <summary>
		/// Webサイトを表示する
		/// </summary>
		/// <param name="parameter"></param>
		public void Execute(object parameter)
		{
			try
			{
				if (!this.CanExecute(parameter))
				{
					return;
				}

				Uri url = new Uri(this.WebUrl);

				ProcessStartInfo psi = new ProcessStartInfo(url.AbsoluteUri)
				{
					UseShellExecute = true
				};

				// Stamped before the process starts, so a second click during a slow launch is
				// already refused.
				ExecutingTime = DateTimeOffset.UtcNow;
				RaiseCanExecuteChanged();

				// The returned Process handle is released at once while the browser keeps running;
				// a null result is allowed by using.
				using (Process.Start(psi))
				{

				}
				Logger.Default.Info(MCode, $"既定のブラウザを起動しました。[{WebUrl}]");
			}
			catch (Exception ex)
			{
				Logger.Default.Error(MCode, ErrMessage, ex);
			}
		}

		/// <summary>
		/// ヘルプページが動作中ではない場合に実行可能とする
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public bool CanExecute(object parameter)
		{
			// ExecutingTime starts as the default DateTimeOffset, so the first call sees a huge
			// elapsed time and returns true.
			TimeSpan elapse = DateTimeOffset.UtcNow - ExecutingTime;

			// A negative elapsed time, as after the system clock is set back, also allows running,
			// so the command cannot stay locked.
			return (ShowWebCommand.Duration < elapse) || (TimeSpan.Zero > elapse);
		}

		private void OnCanExecuteChanged()
		{
			// 非同期呼び出しではボタンの状態が更新されない場合があるため
			// メインスレッドで更新するようDispatcher経由で状態変更通知を送る
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				CanExecuteChanged?.Invoke(this, EventArgs.Empty);
			});
		}

		private void RaiseCanExecuteChanged()
		{
			// まず最初に状態通知イベントを発行する
			this.OnCanExecuteChanged();

			// 実行禁止状態が解除されたタイミングで状態通知イベントを発行する
			Action callback = () =>
			{
				System.Threading.Thread.Sleep(Duration);
				while (!this.CanExecute(null))
				{
					System.Threading.Thread.Sleep(500);
				}
			};

			// BeginInvoke runs the wait on a thread-pool thread; its completion callback then
			// raises the second notification, which OnCanExecuteChanged marshals to the UI thread.
			callback.BeginInvoke(
				(result) =>
				{
					this.OnCanExecuteChanged();
				},
				null
			);
		}

		public event EventHandler CanExecuteChanged;

		#endregion
	}
}
