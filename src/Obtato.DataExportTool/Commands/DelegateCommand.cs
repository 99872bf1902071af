/*
 * Wraps delegates as a WPF ICommand: Execute casts the parameter to TValue and runs the stored
 * action, while CanExecute runs the stored predicate and answers true when none is set. The
 * non-generic subclass ignores the parameter and calls parameterless delegates. CanExecuteChanged
 * fires only when RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace Obtato.DataExportTool.Commands
{
	public class DelegateCommand<TValue>
		: ICommand
	{
		protected Action<TValue> ActExecute;
		protected Func<TValue, bool> FuncCanExecute;

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return this.FuncCanExecute?.Invoke((TValue)parameter) ?? true;
		}

		public void Execute(object parameter)
		{
			this.ActExecute?.Invoke((TValue)parameter);
		}

		public DelegateCommand()
		{

		}

		public DelegateCommand(Action<TValue> execute, Func<TValue, bool> canExecute = null)
		{
			this.ActExecute = execute;
			this.FuncCanExecute = canExecute;
		}

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class DelegateCommand : DelegateCommand<object>
	{
		public DelegateCommand(Action execute, Func<bool> canExecute = null)
		{
			base.ActExecute = (obj) =>
			{
				execute?.Invoke();
			};

			base.FuncCanExecute = (obj) =>
			{
				return canExecute?.Invoke() ?? true;
			};
		}
	}
}
