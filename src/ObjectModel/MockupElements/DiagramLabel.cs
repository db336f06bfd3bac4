/*
 * Mockup label that shows text with an optional image, with settings for image size, image
 * alignment and auto-sizing. New labels get image size 16 and middle-left content. SaveCore writes
 * the fields after the base data, and LoadCore reads them back through the properties, so each
 * assignment goes through ChangeProperty.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramLabel : DiagramUIElement, ICanEnableItem, IImageItem, IImageSizeItem, IImageAlignmentItem, IAutoSizeItem
	{
		private ImageSource mImage;
		private int mImageSize;
		private ImageAlignment mImageAlignment;
		/// <summary>
		/// AutoSize starts false and the alignment starts at the enum's default value, since
		/// neither constructor sets them.
		/// </summary>
		private bool mAutoSize;

		#region Constructors

		internal DiagramLabel()
		{
		}

		internal DiagramLabel(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			mImageSize = 16;
			ContentAlignment = ContentAlignment.MiddleLeft;
		}

		public DiagramLabel(DiagramInfo diagramInfo) 
			: this(diagramInfo, true)
		{
		}

		#endregion

		#region Public Properties

		public ImageSource Image
		{
			get
			{
				return mImage;
			}
			set
			{
				ChangeProperty("Image", ref mImage, value);
			}
		}

		[Styling(StylingTypes.All)]
		public int ImageSize
		{
			get
			{
				return mImageSize;
			}
			set
			{
				ChangeProperty("ImageSize", ref mImageSize, value);
			}
		}

		[Styling(StylingTypes.All)]
		public ImageAlignment ImageAlignment
		{
			get
			{
				return mImageAlignment;
			}
			set
			{
				ChangeProperty("ImageAlignment", ref mImageAlignment, value);
			}
		}

		/// <summary>
		/// Marked for automatic styling only, unlike the other styled settings here, which take all
		/// styling types.
		/// </summary>
		[Styling(StylingTypes.AutomaticStyling)]
		public bool AutoSize
		{
			get
			{
				return mAutoSize;
			}
			set
			{
				ChangeProperty("AutoSize", ref mAutoSize, value);
			}
		}

		public bool SupportsHorizontalImageAlignments
		{
			get
			{
				return true;
			}
		}

		public bool SupportsVerticalImageAlignments
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region Overriden Methods

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);
			context.WriteData("AutoSize", mAutoSize);
			ImageHelper.WriteImage(context, mImage, "Image");
			context.WriteData("ImageSize", mImageSize);
			// Stored by enum member name. Enum.Parse in LoadCore throws if the stored name is not
			// a member, so renaming a member breaks saved data.
			context.WriteData("ImageAlignment", mImageAlignment.ToString());
		}

		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);
			AutoSize = context.ReadBoolean("AutoSize");
			Image = ImageHelper.ReadImage(context, "Image");
			ImageSize = context.ReadInt32("ImageSize");
			ImageAlignment = (ImageAlignment)Enum.Parse(typeof(ImageAlignment), context.ReadString("ImageAlignment"));
		}
		#endregion




	}
}
