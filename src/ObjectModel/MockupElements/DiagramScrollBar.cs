/*
 * Abstract base for mockup scroll bars that adds background and border colors to a UI element. It
 * shows no text and allows no content alignment. Both colors are written after the base data as
 * XML color strings and are read back through their properties.
 */
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Drawing;
using Color = System.Windows.Media.Color;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public abstract class DiagramScrollBar : DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem
	{
		private Color mBackgroundColor;
		private Color mBorderColor;

		#region Constructors

		internal DiagramScrollBar()
		{
		}

		internal DiagramScrollBar(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			// These defaults apply only through the diagram constructor: the base default border
			// color and a gainsboro background.
			mBorderColor = DefaultBorderColor;
			mBackgroundColor = Colors.Gainsboro;
		}

		#endregion

		#region Public Properties

		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get
			{
				return mBackgroundColor;
			}
			set
			{
				ChangeProperty("BackgroundColor", ref mBackgroundColor, value);
			}
		}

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

		public override TextSupportModes TextSupport
		{
			get
			{
				return TextSupportModes.None;
			}
        }

        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // Zero means that no alignment flag is set.
                return 0;
            }
        }
        #endregion

        #region Overriden Methods

        internal override void SaveCore(IDnaSerializationContext context)
        {
            base.SaveCore(context);
            context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
            context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);
            // Reads the same keys that SaveCore writes, after the base class has read its own
            // data.
            BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
            BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
        }
        #endregion




    }
}
