/*
 * Models a radio button on a mockup diagram. It extends the shared button base with a secondary
 * colour and a fixed set of allowed content alignments. The secondary colour is saved and loaded
 * after whatever the base writes or reads, under the key SecondaryColor.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A radio button element on a diagram.
	/// </summary>
	public class DiagramRadioButton:DiagramButtonBase, ISecondaryColorItem, IDesaturatedItem
	{
        private Color mSecondaryColor;

        #region Constructor

        internal DiagramRadioButton()
        {
        }
        /// <summary>
        /// BackgroundColor belongs to the base class, so it is set through its property; the
        /// secondary colour is this class's own field and is written directly.
        /// </summary>
        internal DiagramRadioButton(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
			// Init
			this.ContentAlignment = ContentAlignment.MiddleLeft;
			this.BackgroundColor = DiagramUIElement.DefaultBackgroundColor;
            this.mSecondaryColor = DiagramUIElement.DefaultSecondaryColor;
		}
        /// <summary>
        /// Creates a new instance of the DiagramRadioButton class
		/// </summary>
		public DiagramRadioButton(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		#region ISecondaryColorItem Members

        [Styling(StylingTypes.All)]
        public Color SecondaryColor
		{
			get
			{
				return this.mSecondaryColor;
			}
			set
			{
				this.ChangeProperty<Color>("SecondaryColor",ref this.mSecondaryColor,value);
			}
		}

        #endregion
        #region DiagramItem overrides



        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // Bit flags combined with OR allow top centre, middle left, middle right and
                // bottom centre. The MiddleLeft default set in the constructor is one of these.
                return  ContentAlignment.TopCenter
                        | ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight
                        | ContentAlignment.BottomCenter;
            }
        }

        #endregion
        #region Serialization

        /// <summary>
		/// Called when saving this diagram item.
		/// </summary>
		/// <param name="context"></param>
		internal override void SaveCore(IDnaSerializationContext context)
		{
			// Base
			base.SaveCore(context);
			// Self
            context.WriteData("SecondaryColor", ColorHelper.ToXmlString(this.mSecondaryColor));
		}



		/// <summary>
		/// Called when loading this diagram item.
		/// </summary>
		/// <param name="context"></param>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			// Base
			base.LoadCore(context);
			// Self
            this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		}
		#endregion
	}

}
