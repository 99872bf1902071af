/*
 * Holds a cancel flag that a command binding or a direct DoCancel call sets, then runs every
 * registered callback in list order; code doing the work polls IsCancel or GetIsCancel to stop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Obtato.DataExportTool.Commands
{
	public class CancelationCommand
		: MarshalByRefObject
		, ICommand
		, IDisposable
	{
		#region - Public Properties -

		public List<Action> CallbackHandlers { get; }
			= new List<Action>();

		/// <summary>
		/// Volatile so that a worker thread polling the flag sees a cancel set on another thread.
		/// </summary>
		private volatile bool _IsCancel = false;
		public bool IsCancel
		{
			get => _IsCancel;
			private set => _IsCancel = value;
		}

		#endregion

		#region - Constructor -

		public CancelationCommand()
		{
			IsCancel = false;
		}

		#endregion

		#region - Public Methods -

		public void DoCancel()
		{
			IsCancel = true;

			// Handlers run synchronously on the caller's thread in the order they were added; a
			// null entry is skipped, and an exception from one stops the rest.
			CallbackHandlers
				.ForEach(handler => handler?.Invoke());
		}

		public event EventHandler CanExecuteChanged;
		public void Execute(object parameter)
		{
			DoCancel();
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region - Public Methods -

		public void Dispose()
		{
			// Only the callbacks are cleared; IsCancel keeps its value.
			CallbackHandlers.Clear();
		}

		public bool GetIsCancel()
		{
			return IsCancel;
		}

		#endregion
	}
}
