/*
 * A push button that adds an optional image, its size and its alignment to the base button state,
 * and allows both horizontal and vertical image alignments.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramButton : DiagramButtonBase, IImageItem, IImageSizeItem, IImageAlignmentItem
	{
		#region vars
		private ImageSource mImage;
		private int mImageSize;
		private ImageAlignment mImageAlignment;
		#endregion

		#region constructors
		internal DiagramButton()
			: base() { }
		/// <summary>
		/// ImageSize starts at 16 and ImageAlignment at the enum's zero value. The background goes
		/// through the BackgroundColor setter, unlike the border default, which the base writes
		/// straight to its field.
		/// </summary>
		internal DiagramButton(DiagramInfo diagramInfo, bool isNew) 
			: base(diagramInfo, isNew)
		{
			mImageSize = 16;
			BackgroundColor = Colors.Gainsboro;
		}
		public DiagramButton(DiagramInfo diagramInfo) : this(diagramInfo, true) { } 
		#endregion

		#region properties
		public ImageSource Image
		{
			get { return mImage; }
			set { ChangeProperty("Image", ref mImage, value); }
		}
		[Styling(StylingTypes.All)]
		public int ImageSize
		{
			get { return mImageSize; }
			set { ChangeProperty("ImageSize", ref mImageSize, value); }
		}
		[Styling(StylingTypes.All)]
		public ImageAlignment ImageAlignment
		{
			get { return mImageAlignment; }
			set { ChangeProperty("ImageAlignment", ref mImageAlignment, value); }
		}
		public bool SupportsHorizontalImageAlignments
		{
			get { return true; }
		}
		public bool SupportsVerticalImageAlignments
		{
			get { return true; }
		} 
		#endregion

		#region xml methods
		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			ImageHelper.WriteImage(context, mImage, "Image");
			context.WriteData("ImageSize", mImageSize);
			// The alignment is stored by its member name, so renumbering the enum keeps old
			// documents loadable, but renaming a member makes Enum.Parse throw when LoadCore meets
			// the old name.
			context.WriteData("ImageAlignment", mImageAlignment.ToString());
		}
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			Image = ImageHelper.ReadImage(context, "Image");
			ImageSize = context.ReadInt32("ImageSize");
			ImageAlignment = (ImageAlignment)Enum.Parse(typeof(ImageAlignment), context.ReadString("ImageAlignment"));
		}
		#endregion
	}
}
