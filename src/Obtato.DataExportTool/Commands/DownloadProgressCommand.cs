/*
 * Turns a current and a total count into a percentage message and passes it to the callback given
 * at construction. Execute reads the CurrentValue and TotalValue properties, while
 * UpdateProgressMessage takes the two numbers directly.
 */
using System;
using System.Windows.Input;

namespace Obtato.DataExportTool.Commands
{
	public class DownloadProgressCommand
		: MarshalByRefObject
		, ICommand
	{
		private Action<string> SetProgressMessage { get; }

		#region - Public Properties -

		public long CurrentValue { get; set; }
		public long TotalValue { get; set; }

		#endregion

		#region - Constructor -

		public DownloadProgressCommand(Action<string> setProgressMessage)
		{
			this.SetProgressMessage = setProgressMessage;
		}

		#endregion

		#region - Public Methods -

		public event EventHandler CanExecuteChanged;
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			UpdateProgressMessage(CurrentValue, TotalValue);
		}

		public void UpdateProgressMessage(long current, long total)
		{
			// Math.Max keeps the divisor at 1 or more, so a total of 0 gives 0 % instead of a
			// division by zero; current 50 of total 200 gives 25 %, rounded to a whole number by
			// N0.
			SetProgressMessage?.Invoke(
				$"弥生ドライブからデータをダウンロードしています。\r\nしばらくお待ちください。\r\n\r\nデータ取得中： {(current * 100.0 / Math.Max(1, total)):N0} %");
		}

		#endregion

		#region - Public Methods -

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
