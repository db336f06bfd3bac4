/*
 * Base for ribbon button mockups, holding an image, auto-size, selection and drop-down arrow
 * flags, and background and border colors. Every setter reports changes through the inherited
 * ChangeProperty. SaveCore and LoadCore first let the base element handle its data and then handle
 * these fields by name, and loading goes through the setters. The diagram constructor picks a
 * default image and colors derived from the default secondary color. The parameterless constructor
 * leaves every field at its type default.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using ContentAlignment = System.Drawing.ContentAlignment;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public abstract class DiagramRibbonButton : DiagramUIElement, ICanEnableItem, IImageItem, IAutoSizeItem, ISelectableItem, IBorderColorItem, IBackgroundColorItem
	{
		internal DiagramRibbonButton()
		{ }

		/// <summary>
		/// The defaults are set only by this constructor. The parameterless constructor leaves the
		/// image null and both colors at their zero value.
		/// </summary>
		internal DiagramRibbonButton(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			// The first entry of the image library is used as the default image.
			mImage = ImageLibrary.Images[0];
			mBorderColor = DefaultSecondaryColor;
			// The background uses the secondary color's RGB values at alpha 100 out of 255, about
			// 39 percent opacity, over the same color as the border.
			mBackgroundColor = Color.FromArgb(100, DefaultSecondaryColor.R, DefaultSecondaryColor.G, DefaultSecondaryColor.B);
		}

		public DiagramRibbonButton(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{ }

		public ImageSource Image
		{
			get { return mImage; }
			set { ChangeProperty("Image", ref mImage, value); }
		}

		[Styling(StylingTypes.AutomaticStyling)]
		public bool AutoSize
		{
			get { return mAutoSize; }
			set { ChangeProperty("AutoSize", ref mAutoSize, value); }
		}

		[Styling(StylingTypes.AutomaticStyling)]
		public bool IsSelected
		{
			get { return mIsSelected; }
			set { ChangeProperty("IsSelected", ref mIsSelected, value); }
		}

		[Styling(StylingTypes.AutomaticStyling)]
		public bool ShowDropDownArrow
		{
			get { return mShowDropDownArrow; }
			set { ChangeProperty("ShowDropDownArrow", ref mShowDropDownArrow, value); }
		}

		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
			set { ChangeProperty("BackgroundColor", ref mBackgroundColor, value); }
		}

		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get { return mBorderColor; }
			set { ChangeProperty("BorderColor", ref mBorderColor, value); }
		}

		/// <summary>
		/// Casting zero gives a value with no alignment flags set.
		/// </summary>
		public override ContentAlignment SupportedContentAlignments { get { return (ContentAlignment)0; } }

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("AutoSize", mAutoSize);
			// The image is written by ImageHelper under the Image key, and LoadCore reads it back
			// with the same helper and key.
			ImageHelper.WriteImage(context, mImage, "Image");
			context.WriteData("IsSelected", mIsSelected);
			context.WriteData("ShowDropDownArrow", mShowDropDownArrow);
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
		}

		/// <summary>
		/// Values are read by key, not by position, and each setter raises a change event when the
		/// loaded value differs.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			this.AutoSize = context.ReadBoolean("AutoSize");
			this.Image = ImageHelper.ReadImage(context, "Image");
			this.IsSelected = context.ReadBoolean("IsSelected");
			this.ShowDropDownArrow = context.ReadBoolean("ShowDropDownArrow");
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
		}

		private ImageSource mImage;
		private bool mAutoSize;
		private bool mIsSelected;
		private bool mShowDropDownArrow;
		private Color mBackgroundColor;
		private Color mBorderColor;
	}
}
