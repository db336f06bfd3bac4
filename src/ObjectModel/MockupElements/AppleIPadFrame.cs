/*
 * A grouping element drawn as a tablet frame, with background, border and secondary colours and a
 * button toggle. These are saved as strings after the base group's data. The frame accepts no text
 * and advertises no content alignments. Frames created for a diagram get default colours in the
 * constructor. Loading assigns through the property setters, so each restored value takes the same
 * change path as an edit.
 */
using System.Linq;
using System.Windows;
using Northwoods.GoXam;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	class AppleIPadFrame : DiagramGroupingElement, IBackgroundColorItem, IBorderColorItem, ISecondaryColorItem
	{
		/// <summary>
		/// Sets no defaults, so the colours stay at the all-zero Color value (fully transparent)
		/// and ShowButton is false until loaded.
		/// </summary>
		internal AppleIPadFrame() { }
		internal AppleIPadFrame(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			ContentAlignment = System.Drawing.ContentAlignment.MiddleRight;
			mBackgroundColor = Colors.White;
			// Opaque grey border: alpha 0xFF with red, green and blue each 0x60.
			mBorderColor = Color.FromArgb(0xFF, 0x60, 0x60, 0x60);
			mShowButton = true;
			mSecondaryColor = Colors.Black;
		}
		public AppleIPadFrame(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{ }

		#region Properties

		Color mBackgroundColor;
		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
			set { ChangeProperty("BackgroundColor", ref mBackgroundColor, value); }
		}

		bool mShowButton;
		[Styling(StylingTypes.All)]
		public bool ShowButton
		{
			get { return mShowButton; }
			set { ChangeProperty("ShowButton", ref mShowButton, value); }
		}

		Color mBorderColor;
		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get { return mBorderColor; }
			set { ChangeProperty("BorderColor", ref mBorderColor, value); }
		}

		Color mSecondaryColor;
		[Styling(StylingTypes.All)]
		public Color SecondaryColor
		{
			get { return mSecondaryColor; }
			set { ChangeProperty("SecondaryColor", ref mSecondaryColor, value); }
		}

		public override TextSupportModes TextSupport
		{
			get
			{
				return TextSupportModes.None;
			}
		}

		public override System.Drawing.ContentAlignment SupportedContentAlignments
		{
			get
			{
				// default(ContentAlignment) is zero, which matches none of the named alignments,
				// so no alignment is offered.
				return default(System.Drawing.ContentAlignment);
			}
		}

		#endregion // Properties

		#region Serialization

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("ShowButton", mShowButton);
			// Colours are stored as strings through ColorHelper, and LoadCore reads them back with
			// the matching FromXmlString.
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
		}

		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			ShowButton = context.ReadBoolean("ShowButton");
			BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		}

		#endregion //Serialization
	}
}
