/*
 * Gives the grey look of a desaturated item: a colour becomes a frozen grey brush of the same
 * brightness, and an image a grey bitmap of the same size and transparency.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a <see cref="Color"/> to a grey <see cref="SolidColorBrush"/>, or an
	/// <see cref="ImageSource"/> to a grey <see cref="BitmapSource"/>.
	/// </summary>
	public class DesaturateConverter : IValueConverter
	{
		/// <summary>
		/// Images that are not bitmaps (the library's drawings) are rendered at least this many
		/// pixels wide or high, so that they stay sharp at the usual element sizes.
		/// </summary>
		private const double MinimumRenderSize = 64;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Color)
			{
				Color color = (Color)value;
				byte grey = luminance(color.R, color.G, color.B);
				SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(color.A, grey, grey, grey));
				brush.Freeze();
				return brush;
			}
			ImageSource image = value as ImageSource;
			if (image == null || image.Width <= 0 || image.Height <= 0)
				return value;

			BitmapSource bitmap = image as BitmapSource;
			if (bitmap == null)
			{
				// The higher resolution keeps the bitmap at the drawing's own size in the layout.
				double scale = Math.Max(1, MinimumRenderSize / Math.Max(image.Width, image.Height));
				DrawingVisual visual = new DrawingVisual();
				using (DrawingContext context = visual.RenderOpen())
				{
					context.DrawImage(image, new Rect(0, 0, image.Width, image.Height));
				}
				RenderTargetBitmap rendered = new RenderTargetBitmap((int)Math.Ceiling(image.Width * scale), (int)Math.Ceiling(image.Height * scale), 96 * scale, 96 * scale, PixelFormats.Pbgra32);
				rendered.Render(visual);
				bitmap = rendered;
			}

			// In premultiplied pixels the grey of the colour channels is already premultiplied,
			// so alpha is kept as it is.
			FormatConvertedBitmap converted = new FormatConvertedBitmap(bitmap, PixelFormats.Pbgra32, null, 0);
			int stride = converted.PixelWidth * 4;
			byte[] pixels = new byte[stride * converted.PixelHeight];
			converted.CopyPixels(pixels, stride, 0);
			for (int i = 0; i < pixels.Length; i += 4)
			{
				byte grey = luminance(pixels[i + 2], pixels[i + 1], pixels[i]);
				pixels[i] = pixels[i + 1] = pixels[i + 2] = grey;
			}
			BitmapSource result = BitmapSource.Create(converted.PixelWidth, converted.PixelHeight, bitmap.DpiX, bitmap.DpiY, PixelFormats.Pbgra32, null, pixels, stride);
			result.Freeze();
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		/// <summary>
		/// Brightness by the usual weights of red, green and blue.
		/// </summary>
		private static byte luminance(byte red, byte green, byte blue)
		{
			return (byte)((red * 299 + green * 587 + blue * 114) / 1000);
		}
	}
}
