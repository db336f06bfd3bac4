/*
 * A grouping panel mockup with only a border color and a background color. It reports no text
 * support and no content alignments. Unlike the list and menu elements, it sets its default colors
 * in the internal diagram constructor, so both public and internal creation get them. The colors
 * are saved and loaded by key after the base grouping element's data.
 */
using System.Linq;
using System.Windows.Media;
using ContentAlignment = System.Drawing.ContentAlignment;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramPanel : DiagramGroupingElement, IBorderColorItem, IBackgroundColorItem
	{
		internal DiagramPanel()
		{ }

		/// <summary>
		/// The colors are set here, not in the public constructor, so instances built through this
		/// internal path also start with the shared defaults.
		/// </summary>
		internal DiagramPanel(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			mBorderColor = DiagramUIElement.DefaultBorderColor;
			mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;
		}

		public DiagramPanel(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{ }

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

		/// <summary>
		/// This element does not support text.
		/// </summary>
		public override TextSupportModes TextSupport { get { return TextSupportModes.None; } }

		/// <summary>
		/// Zero means that no alignment flag is set.
		/// </summary>
		public override ContentAlignment SupportedContentAlignments { get { return (ContentAlignment)0; } }

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
		}

		/// <summary>
		/// Loading goes through the setters, so a color that changes raises a change event.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
		}

		private Color mBorderColor;
		private Color mBackgroundColor;
	}
}
