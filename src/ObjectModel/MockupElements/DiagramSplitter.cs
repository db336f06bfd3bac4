/*
 * Abstract base for mockup splitters: a UI element with one border color, no text and no content
 * alignment. New instances take the base default border color. The color is saved as an XML color
 * string after the base data and is restored through its property.
 */
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Drawing;
using Color = System.Windows.Media.Color;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public abstract class DiagramSplitter : DiagramUIElement, IBorderColorItem, ICanEnableItem
	{
		private Color mBorderColor;

		#region Constructors

		internal DiagramSplitter()
		{
		}

		internal DiagramSplitter(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			// Only the diagram constructor sets this; the parameterless constructor leaves the
			// type default.
			mBorderColor = DefaultBorderColor;
		}

		#endregion

		#region Public Properties

		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get
			{
				return mBorderColor;
			}
			set
			{
				ChangeProperty("BorderColor", ref mBorderColor, value);
			}
		}

        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // Zero means that no alignment flags are set.
                return 0;
            }
        }
        #endregion

        public override TextSupportModes TextSupport
        {
            get
            {
                return TextSupportModes.None;
            }
        }
        #region Overriden Methods

        internal override void SaveCore(IDnaSerializationContext context)
        {
            base.SaveCore(context);
            context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);
            BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
        }

        #endregion

    }
}
