/*
 * Mockup group box: a grouping element with a border color, which new instances set to dim gray
 * along with top-left content. The color is styled with all styling types and is stored as an XML
 * color string after the base data.
 */
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Drawing;
using Color = System.Windows.Media.Color;


namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramGroupBox : DiagramGroupingElement, IBorderColorItem
	{
		private Color mBorderColor;

		#region Constructors

		/// <summary>
		/// Leaves the border color at its type default; only the diagram constructor sets dim gray.
		/// </summary>
		internal DiagramGroupBox()
		{
		}

		internal DiagramGroupBox(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
            ContentAlignment = ContentAlignment.TopLeft;
			mBorderColor = Colors.DimGray;
		}

		public DiagramGroupBox(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{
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

        public override System.Drawing.ContentAlignment SupportedContentAlignments
        {
            get 
            {
                // Allows every top and bottom alignment plus middle left and middle right,
                // combined as flags.
                return TopContentAlignments | BottomContentAlignments | ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight;
            }
        }

        #endregion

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
