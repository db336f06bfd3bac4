/*
 * Bundles the node, the adorned element, the edited text block and its part so in-place text
 * editing code can pass them as one value.
 */
using System.Windows;
using System.Windows.Controls;
using Northwoods.GoXam;

namespace Ralbevio.LannoRex.Sketch.UI
{
	class TextEditorContext
	{
		private Northwoods.GoXam.Node mNode;
		private TextBlock mTextBlock;
		private Part mPart;
		private FrameworkElement mAdornedElement;

		public TextEditorContext(Node node, FrameworkElement adornedElement, TextBlock textBlock, Part part)
		{
			mNode = node;
			mAdornedElement = adornedElement;
			mTextBlock = textBlock;
			mPart = part;
		}

		public Node Node
		{
			get
			{
				return mNode;
			}
		}

		public FrameworkElement AdornedElement
		{
			get
			{
				return mAdornedElement;
			}
		}

		public TextBlock TextBlock
		{
			get
			{
				return mTextBlock;
			}
		}

		public Part Part
		{
			get
			{
				return mPart;
			}
		}

		public object Data
		{
			// Read from the part on each call, so it follows the part's current data; Part must
			// not be null.
			get
			{
				return mPart.Data;
			}
		}
	}
}
