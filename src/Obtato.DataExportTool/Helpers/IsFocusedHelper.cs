/*
 * Attached property that lets a binding move focus: setting IsFocused to true on a Control gives
 * it both logical and keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtato.DataExportTool.Helpers
{
	public class IsFocusedHelper
	{
		public static readonly DependencyProperty IsFocusedProperty =
			   DependencyProperty.RegisterAttached(
				   "IsFocused",
				   typeof(bool),
				   typeof(IsFocusedHelper),
				   new PropertyMetadata(false, new PropertyChangedCallback(OnIsFocusedPropertyChanged))
			   );

		public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);
		public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);

		private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Only a change to true acts, and non-Control elements are ignored. The callback runs
			// only when the value changes, so the property must return to false before another
			// true can focus the control again.
			if (d is Control control && (bool)e.NewValue)
			{
				control.Focus();
				Keyboard.Focus(control);
			}
		}
	}
}
