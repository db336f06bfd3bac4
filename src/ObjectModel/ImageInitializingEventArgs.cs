/*
 * Event data carrying a single image, fixed at construction and exposed read-only through Image.
 */
using System;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public class ImageInitializingEventArgs : EventArgs
	{
		ImageSource mImage;

		//----------------------------------------------------------------------
		public ImageInitializingEventArgs(ImageSource image)
		//----------------------------------------------------------------------
		{
			mImage = image;
		}

		//----------------------------------------------------------------------
		public ImageSource Image
		//----------------------------------------------------------------------
		{
			get { return mImage; }
		}
	}
}
