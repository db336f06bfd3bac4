/*
 * Immutable holder for one tag-cloud entry: its text, its size and the DiagramTagCloud it belongs
 * to.
 */
using System;
using System.Diagnostics;

namespace Ralbevio.LannoRex.Sketch.UI
{
	[DebuggerDisplay("{Size}: {Text}")]
	internal class TagCloudItemInfo
	{
		ObjectModel.MockupElements.DiagramTagCloud mItem;
		String mText;
		double mSize;

		public TagCloudItemInfo(ObjectModel.MockupElements.DiagramTagCloud item, String text, double size)
		{
			mItem = item;
			mText = text;
			mSize = size;
		}

		public ObjectModel.MockupElements.DiagramTagCloud Item
		{
			get
			{
				return mItem;
			}
		}

		public String Text
		{
			get
			{
				return mText;
			}
		}

		public double Size
		{
			get
			{
				return mSize;
			}
		}
	}
}
