/*
 * A formatting bar element with border and background colours and the same text options as the
 * calendar: font family, font style and content colour, with no content alignments. Both colours
 * are saved as colour strings after the base element's data and loaded back through their setters.
 */
using System.Linq;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramFormatBar : DiagramUIElement, IBorderColorItem, IBackgroundColorItem
	{
		#region vars
		private Color mBorderColor;
		private Color mBackgroundColor;
		#endregion

		#region constructors
		internal DiagramFormatBar()
			: base() { }
		/// <summary>
		/// Both colours are stored straight into the fields, so building a new bar does not go
		/// through ChangeProperty.
		/// </summary>
		internal DiagramFormatBar(DiagramInfo diagramInfo, bool isNew) 
			: base(diagramInfo, isNew)
		{
			mBorderColor = DefaultBorderColor;
			mBackgroundColor = DefaultBackgroundColor;
		}
		public DiagramFormatBar(DiagramInfo diagramInfo) : this(diagramInfo, true) { } 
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
		public override TextSupportModes TextSupport
		{
			get { return TextSupportModes.FontFamily | TextSupportModes.FontStyle | TextSupportModes.ContentColor; }
		}
		/// <summary>
		/// Zero combines none of the ContentAlignment flags, so no alignment is offered.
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
		}
		/// <summary>
		/// The keys must match SaveCore one for one.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
		}
		#endregion
	}
}
