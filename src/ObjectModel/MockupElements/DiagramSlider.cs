/*
 * Models a slider on a mockup diagram with a numeric value and background and border colours. It
 * takes no text and offers no content alignment. New sliders use Gainsboro as the background
 * rather than the shared default. SaveCore and LoadCore call the base first and then handle three
 * keys in matching order, with loading going through the public setters.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A slider
	/// </summary>
	public class DiagramSlider: DiagramUIElement, IBackgroundColorItem, IBorderColorItem, IValueItem
	{
		
        // Variables
		private Color mBackgroundColor;
		private Color mBorderColor;
		// End Variables
		private double mValue;

        #region Constructor

        /// <summary>
        /// Leaves both colours all-zero and Value at 0.
        /// </summary>
        internal DiagramSlider()
        {
        }
        /// <summary>
        /// Value is not set and stays 0. Only the two colours are initialised, and the background
        /// uses the named WPF colour Gainsboro.
        /// </summary>
        internal DiagramSlider(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
			// Init
			this.mBorderColor = DiagramUIElement.DefaultBorderColor;
			this.mBackgroundColor = Colors.Gainsboro;
		}
        /// <summary>
        /// Creates a new instance of the DiagramSlider class
		/// </summary>
		public DiagramSlider(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		#region Public Diagram Methods

		#region Public properties

		
		#region Value
		/// <summary>
		/// Value of the slider
		/// </summary>
		public double Value
		{
			get
			{
				return mValue;
			}
			set
			{
				// Any double is accepted unchanged; no bounds are checked here.
				this.ChangeProperty<double>("Value",ref this.mValue,value);
			}
		}
		#endregion

		#endregion
		#region IBackgroundColorItem Members

		/// <summary>
		/// Background color of the slider
		/// </summary>
		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get
			{
				return this.mBackgroundColor;
			}
			set
			{
				this.ChangeProperty<Color>("BackgroundColor",ref this.mBackgroundColor,value);
			}
		}

		#endregion
		#region IBorderColorItem Members
		
		/// <summary>
		/// Border color of the slider
		/// </summary>
		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get
			{
				return this.mBorderColor;
			}
			set
			{
				this.ChangeProperty<Color>("BorderColor",ref this.mBorderColor,value);
			}
		}


		#endregion
        #region DiagramItem overrides


        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // Zero matches no named alignment, so no text position is offered.
                return  default(ContentAlignment);
            }
        }

        public override TextSupportModes TextSupport
        {
            get
            {
                // Overrides the base text support with None, so this element reports that it takes
                // no text.
                return TextSupportModes.None;
            }
        }
        #endregion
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
			context.WriteData("BackgroundColor",ColorHelper.ToXmlString(this.mBackgroundColor));
			context.WriteData("BorderColor",ColorHelper.ToXmlString(this.mBorderColor));
			// Written as a double without conversion; LoadCore reads it with ReadDouble under the
			// same key.
			context.WriteData("Value",this.mValue);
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
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			// These colour keys must match those written in SaveCore.
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.Value =context.ReadDouble("Value");
		}
		#endregion
	}

}
