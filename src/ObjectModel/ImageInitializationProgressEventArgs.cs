/*
 * Carries one image together with its index and a total count as event data. All three are set
 * once in the constructor and exposed through read-only properties.
 */
using System;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public class ImageInitializationProgressEventArgs : EventArgs
	{
		ImageSource mImage;
		/// <summary>
		/// Index and Count are stored exactly as given, and the constructor checks neither against
		/// the other.
		/// </summary>
		int mIndex;
		int mCount;

		//----------------------------------------------------------------------
		public ImageInitializationProgressEventArgs(ImageSource image, int index, int count)
		//----------------------------------------------------------------------
		{
			mImage = image;
			mIndex = index;
			mCount = count;
		}

		//----------------------------------------------------------------------
		public ImageSource Image
		//----------------------------------------------------------------------
		{
			get { return mImage; }
		}

		//----------------------------------------------------------------------
		public int Index
		//----------------------------------------------------------------------
		{
			get { return mIndex; }
		}

		//----------------------------------------------------------------------
		public int Count
		//----------------------------------------------------------------------
		{
			get { return mCount; }
		}
	}
}
