/*
 * Models a multi-line text area on a mockup diagram, with background and border colours and
 * switches for vertical and horizontal scroll bars. New areas take the shared colour defaults and
 * place text at the top left, and both scroll bars start hidden. It keeps the base class's
 * supported alignments. SaveCore writes the four values after the base data, and LoadCore reads
 * the same keys back through the public setters.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A text area element on a diagram.
	/// </summary>
	public class DiagramTextArea: DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem
	{
		
		// Variables
		private Color mBackgroundColor;
		/// <summary>
		/// The colours are WPF Color values, not System.Drawing ones, because of the Color alias
		/// among the using directives. They change only in the constructor or through the
		/// properties.
		/// </summary>
		private Color mBorderColor;
		private bool mShowVerticalScrollBar;
		private bool mShowHorizontalScrollBar;
        // End Variables

        #region Constructor

        internal DiagramTextArea()
        {
        }
        /// <summary>
        /// ContentAlignment is set through the inherited property. Neither scroll bar flag is
        /// assigned, so both start false.
        /// </summary>
        internal DiagramTextArea(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
			// Init
			this.mBorderColor = DiagramUIElement.DefaultBorderColor;
			this.mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;
			this.ContentAlignment = ContentAlignment.TopLeft;
		}
        /// <summary>
        /// Creates a new instance of the DiagramTextArea class
		/// </summary>
		public DiagramTextArea(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		#region Public Diagram Methods

		#region Public properties

		
		#endregion
		#region IBackgroundColorItem Members

		/// <summary>
		/// Background color of the text area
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
		/// Border color of the text area.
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

        #region ShowVerticalScrollBar
		
		/// <summary>
		/// Whether to show the vertical scroll bar.
		/// </summary>
		[Styling(StylingTypes.All)]
		public bool ShowVerticalScrollBar
		{
			get
			{
				return this.mShowVerticalScrollBar;
			}
			set
			{
				// Both scroll bar flags carry Styling(All) like the colours, and each is
				// independent of the other.
				this.ChangeProperty<bool>("ShowVerticalScrollBar",ref this.mShowVerticalScrollBar,value);
			}
		}
         #endregion
        #region ShowHorizontalScrollBar

        /// <summary>
        /// Whether to show the horizontal scroll bar.
        /// </summary>
        [Styling(StylingTypes.All)]
        public bool ShowHorizontalScrollBar
        {
            get
            {
                return this.mShowHorizontalScrollBar;
            }
            set
            {
                this.ChangeProperty<bool>("ShowHorizontalScrollBar", ref this.mShowHorizontalScrollBar, value);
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
			// The two flags are stored as booleans under separate keys, and LoadCore reads them
			// with ReadBoolean in the same order.
			context.WriteData("ShowVerticalScrollBar",this.mShowVerticalScrollBar);
            context.WriteData("ShowHorizontalScrollBar", this.mShowHorizontalScrollBar);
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
			// Each colour string must parse with ColorHelper.FromXmlString; the keys match those
			// in SaveCore.
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.ShowVerticalScrollBar =context.ReadBoolean("ShowVerticalScrollBar");
            this.ShowHorizontalScrollBar = context.ReadBoolean("ShowHorizontalScrollBar");
		}
		#endregion
	}
}
