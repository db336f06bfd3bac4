/*
 * Gives an element the keyboard focus once its window or panel has loaded.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Focus helpers for dialogs.
	/// </summary>
	internal static class FocusHelper
	{
		/// <summary>
		/// Focuses <paramref name="element"/> when <paramref name="scope"/> has loaded (at once if
		/// it already has).
		/// </summary>
		public static void SetInitialElement(FrameworkElement scope, IInputElement element)
		{
			if (scope == null || element == null)
				return;
			if (scope.IsLoaded)
			{
				Keyboard.Focus(element);
				return;
			}
			RoutedEventHandler handler = null;
			handler = delegate
			{
				scope.Loaded -= handler;
				Keyboard.Focus(element);
			};
			scope.Loaded += handler;
		}
	}
}
