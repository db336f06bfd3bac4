/*
 * A calendar element with border, background and secondary colours, all saved as colour strings
 * through ColorHelper after the base element's data and read back under the same keys. Its text
 * options cover font family, font style and content colour, and it offers no content alignments.
 */
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramCalendar : DiagramUIElement, IBorderColorItem, IBackgroundColorItem, ISecondaryColorItem
	{
		#region vars
		private Color mBorderColor;
		private Color mBackgroundColor;
		private Color mSecondaryColor; 
		#endregion

		#region constructors
		internal DiagramCalendar() 
			: base() { }
		/// <summary>
		/// All three colours take their defaults straight into the fields, so construction does not
		/// go through ChangeProperty.
		/// </summary>
		internal DiagramCalendar(DiagramInfo diagramInfo, bool isNew) 
			: base(diagramInfo, isNew)
		{
			mBorderColor = DefaultBorderColor;
			mBackgroundColor = DefaultBackgroundColor;
			mSecondaryColor = DefaultSecondaryColor;
		}
		/// <summary>
		/// Public entry point; it always passes isNew as true.
		/// </summary>
		public DiagramCalendar(DiagramInfo diagramInfo) : this(diagramInfo, true) { } 
		#endregion

		#region properties
		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get { return mBorderColor; }
			set { ChangeProperty("BorderColor", ref mBorderColor, value); }
		}
		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
			set { ChangeProperty("BackgroundColor", ref mBackgroundColor, value); }
		}
		[Styling(StylingTypes.All)]
		public Color SecondaryColor
		{
			get { return mSecondaryColor; }
			set { ChangeProperty("SecondaryColor", ref mSecondaryColor, value); }
		}
		public override TextSupportModes TextSupport
		{
			get { return TextSupportModes.FontFamily | TextSupportModes.FontStyle | TextSupportModes.ContentColor; }
		}
		/// <summary>
		/// Zero sets none of the System.Drawing.ContentAlignment flags, so no alignment choice
		/// applies to this element.
		/// </summary>
		public override System.Drawing.ContentAlignment SupportedContentAlignments
		{
			get { return 0; }
		}
		#endregion

		#region xml methods
		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
		}
		/// <summary>
		/// Order and keys mirror SaveCore, and each setter call goes through ChangeProperty just as
		/// an edit would.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		} 
		#endregion
	}
}
