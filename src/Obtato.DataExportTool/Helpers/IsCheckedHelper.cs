/*
 * Attached bool property that keeps a RadioButton's IsChecked and IsCheckedEx in step in both
 * directions, so a binding on IsCheckedEx also sees the button being unchecked. The coerce
 * callback wires the Loaded handler; Loaded and Unloaded then swap each other in and out,
 * attaching Checked and Unchecked only while the element is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtato.DataExportTool.Helpers
{
	public static class IsCheckedHelper
	{
		public static readonly DependencyProperty IsCheckedExProperty
			= DependencyProperty.RegisterAttached(
				"IsCheckedEx",
				typeof(bool),
				typeof(IsCheckedHelper),
				new UIPropertyMetadata(false, OnIsCheckedExChange, OnIsCheckedExCoerce)
			);

		public static bool GetIsCheckedEx(DependencyObject obj) => (bool)obj.GetValue(IsCheckedExProperty);
		public static void SetIsCheckedEx(DependencyObject obj, bool value) => obj.SetValue(IsCheckedExProperty, value);

		public static void OnIsCheckedExChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is RadioButton radioButton)
			{
				// Pushes the new value to IsChecked; the resulting Checked or Unchecked event
				// writes the same value back, which raises no further change, so the loop stops.
				radioButton.IsChecked = GetIsCheckedEx(radioButton);
			}
		}

		// 値が変わらない設定（既定値の false）でも呼ばれるため、ここでイベントを接続する
		private static object OnIsCheckedExCoerce(DependencyObject sender, object baseValue)
		{
			if (sender is FrameworkElement frameworkElement && frameworkElement.IsLoaded == false)
			{
				// Removing before adding leaves a single Loaded subscription however often
				// coercion runs.
				frameworkElement.Loaded -= OnLoaded;
				frameworkElement.Loaded += OnLoaded;
			}
			else if (sender is FrameworkElement loadedElement)
			{
				// 読み込み後に設定された場合は、接続済みのイベントを外してから接続し直す
				OnUnloaded(loadedElement, null);
				// OnUnloaded drops Checked, Unchecked and Unloaded and adds Loaded; OnLoaded then
				// removes Loaded and re-adds the rest, leaving each handler attached once.
				OnLoaded(loadedElement, null);
			}

			return baseValue;
		}

		private static void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement frameworkElement)
			{
				// Loaded is detached here and restored by OnUnloaded, so the handlers do not stack
				// up across load cycles.
				frameworkElement.Loaded -= OnLoaded;
				frameworkElement.Unloaded += OnUnloaded;
			}

			if (sender is RadioButton radioButton)
			{
				radioButton.Checked += OnChecked;
				radioButton.Unchecked += OnUnchecked;
			}
		}

		private static void OnChecked(object sender, RoutedEventArgs e)
		{
			if (sender is RadioButton radioButton)
			{
				// GetValueOrDefault maps an indeterminate (null) IsChecked to false.
				SetIsCheckedEx(radioButton, radioButton.IsChecked.GetValueOrDefault());
			}
		}

		private static void OnUnchecked(object sender, RoutedEventArgs e)
		{
			if (sender is RadioButton radioButton)
			{
				SetIsCheckedEx(radioButton, radioButton.IsChecked.GetValueOrDefault());
			}
		}

		private static void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement frameworkElement)
			{
				frameworkElement.Unloaded -= OnUnloaded;
				frameworkElement.Loaded += OnLoaded;
			}

			if (sender is RadioButton radioButton)
			{
				radioButton.Checked -= OnChecked;
				radioButton.Unchecked -= OnUnchecked;
			}
		}
	}
}
