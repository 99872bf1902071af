/*
 * Page base class that mirrors whether it is loaded into the IsPageLoaded dependency property, so
 * bindings and triggers can react to it, and logs each display using the page title.
 */
using System.Windows;
using System.Windows.Controls;
using Obtato.DataExportTool.Loggers;

namespace Obtato.DataExportTool.Controls
{
	/// <summary>
	/// IsPageLoadedプロパティを持つページクラス
	/// </summary>
	public class LoadedNotifierPage
		: Page
	{
		/// <summary>
		/// このページのロード状態を示す依存オブジェクト
		/// </summary>
		public static readonly DependencyProperty IsPageLoadedProperty
			= DependencyProperty.Register(
				"IsPageLoaded",
				typeof(bool),
				typeof(LoadedNotifierPage),
				new UIPropertyMetadata(false)
			);

		#region - Public Properties -

		/// <summary>
		/// このページのロード状態
		/// </summary>
		public bool IsPageLoaded
		{
			get
			{
				return (bool)GetValue(IsPageLoadedProperty);
			}
			set
			{
				SetValue(IsPageLoadedProperty, value);
			}
		}

		#endregion

		#region - Constructor -

		/// <summary>
		/// クラス インスタンスを初期化する。
		/// </summary>
		public LoadedNotifierPage()
		{
			// The page itself cannot take keyboard focus.
			this.Focusable = false;

			// The handlers are static and find the page through sender, so one pair of methods
			// serves every instance.
			this.Loaded += LoadedNotifierPage.OnLoaded;
			this.Unloaded += LoadedNotifierPage.OnUnloaded;
		}

		#endregion

		/// <summary>
		/// OnLoadedイベントルーチン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (sender is LoadedNotifierPage lp)
			{
				// Loaded fires again each time the page re-enters the visual tree after an
				// Unloaded, so the flag and the log line repeat for each display.
				lp.IsPageLoaded = true;

				Logger.Default.Info(
					MaintenanceCode.Application,
					$"[{lp.Title}]を表示します。"
				);
			}
		}

		// <summary>
		/// OnUnloadedイベントルーチン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (sender is LoadedNotifierPage lp)
			{
				lp.IsPageLoaded = false;
			}
		}
	}
}
