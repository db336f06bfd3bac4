/*
 * Supplies brushes whose Color tracks a system color. Each brush is built lazily on first access
 * and cached in a static field, so every caller shares one instance. Each getter creates an empty
 * SolidColorBrush, asks a DynamicResourceExtension for the system color key, and stores the result
 * in ColorProperty. The five getters differ only in the key.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Provides bindings and acts as a resource provider for commonly used dynamic brushes.
	/// </summary>
	public static class DynamicBrushes
	{
		/// <summary>
		/// Null until the matching getter first runs; afterwards the same brush is returned on
		/// every call.
		/// </summary>
		private static SolidColorBrush mWindowBrush;
		private static SolidColorBrush mWindowTextBrush;
		private static SolidColorBrush mActiveBorderBrush;
		private static SolidColorBrush mGrayTextBrush;
		private static SolidColorBrush mHighlightBrush;

		/// <summary>
		/// Gets the <see cref="SystemColors.WindowBrush"/>.
		/// </summary>
		public static SolidColorBrush Window
		{
			get
			{
				if (mWindowBrush == null)
				{
					SolidColorBrush brush = new SolidColorBrush();
					DynamicResourceExtension resource = new DynamicResourceExtension(SystemColors.WindowColorKey);
					// ProvideValue with no service provider yields a resource reference expression
					// rather than a Color. SetValue therefore attaches a lookup of the key instead
					// of a fixed color, which the typed Color property could not accept.
					brush.SetValue(SolidColorBrush.ColorProperty, resource.ProvideValue(null));
					mWindowBrush = brush;
				}
				return mWindowBrush;
			}
		}

		/// <summary>
		/// Gets the <see cref="SystemColors.WindowTextBrush"/>.
		/// </summary>
		public static SolidColorBrush WindowText
		{
			get
			{
				if (mWindowTextBrush == null)
				{
					SolidColorBrush brush = new SolidColorBrush();
					DynamicResourceExtension resource = new DynamicResourceExtension(SystemColors.WindowTextColorKey);
					brush.SetValue(SolidColorBrush.ColorProperty, resource.ProvideValue(null));
					mWindowTextBrush = brush;
				}
				return mWindowTextBrush;
			}
		}

		/// <summary>
		/// Gets the <see cref="SystemColors.ActiveBorderBrush"/>.
		/// </summary>
		public static SolidColorBrush ActiveBorder
		{
			get
			{
				if (mActiveBorderBrush == null)
				{
					SolidColorBrush brush = new SolidColorBrush();
					DynamicResourceExtension resource = new DynamicResourceExtension(SystemColors.ActiveBorderColorKey);
					brush.SetValue(SolidColorBrush.ColorProperty, resource.ProvideValue(null));
					mActiveBorderBrush = brush;
				}
				return mActiveBorderBrush;
			}
		}

		/// <summary>
		/// Gets the <see cref="SystemColors.GrayTextBrush"/>.
		/// </summary>
		public static SolidColorBrush GrayText
		{
			get
			{
				if (mGrayTextBrush == null)
				{
					SolidColorBrush brush = new SolidColorBrush();
					DynamicResourceExtension resource = new DynamicResourceExtension(SystemColors.GrayTextColorKey);
					brush.SetValue(SolidColorBrush.ColorProperty, resource.ProvideValue(null));
					mGrayTextBrush = brush;
				}
				return mGrayTextBrush;
			}
		}

		/// <summary>
		/// Gets the <see cref="SystemColors.HighlightBrush"/>.
		/// </summary>
		public static SolidColorBrush Highlight
		{
			get
			{
				if (mHighlightBrush == null)
				{
					SolidColorBrush brush = new SolidColorBrush();
					DynamicResourceExtension resource = new DynamicResourceExtension(SystemColors.HighlightColorKey);
					brush.SetValue(SolidColorBrush.ColorProperty, resource.ProvideValue(null));
					// Same pattern keyed on HighlightColorKey. The brush is left unfrozen and
					// shared, so changing it in one place changes it for every user.
					mHighlightBrush = brush;
				}
				return mHighlightBrush;
			}
		}
	}
}
