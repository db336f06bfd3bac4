/*
 * Hooks the image library so that every image it initializes is tagged with its gallery category
 * and gets a preview bitmap, rendered at the diagram window's preview size and stored on the
 * diagram control. Init must run before images initialize, because the handler is attached only
 * there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal static class ImageHelper
	{
		internal static void Init(Dispatcher dispatcher)
		{
			ImageLibrary.ImageInitializing += new EventHandler<ImageInitializingEventArgs>(ImageLibrary_ImageInitializing);
			ImageLibrary.SetDispatcher(dispatcher);
		}

		static void ImageLibrary_ImageInitializing(object sender, ImageInitializingEventArgs e)
		{
			PopupGallery.SetCategory(e.Image, ImageLibrary.GetLibraryCategory(e.Image));
			createPreviewImage(e.Image);
		}

		private static void createPreviewImage(ImageSource original)
		{
			// The size is rounded up so that a fractional preview size still gets a bitmap
			// covering it. At 96 DPI one pixel is one device-independent unit.
			RenderTargetBitmap preview = new RenderTargetBitmap((int)Math.Ceiling(DiagramWindow.PreviewImageSize), (int)Math.Ceiling(DiagramWindow.PreviewImageSize), 96.0, 96.0, PixelFormats.Pbgra32);

			Image image = new Image();
			image.Source = original;
			image.Width = DiagramWindow.PreviewImageSize;
			image.Height = DiagramWindow.PreviewImageSize;
			image.Stretch = Stretch.Uniform;

			// Force the image through the layout pass
			image.Measure(new Size(DiagramWindow.PreviewImageSize, DiagramWindow.PreviewImageSize));
			image.Arrange(new Rect(0, 0, DiagramWindow.PreviewImageSize, DiagramWindow.PreviewImageSize));

			preview.Render(image);

			DiagramControl.SetPreviewImage(original, preview);
		}
	}
}
