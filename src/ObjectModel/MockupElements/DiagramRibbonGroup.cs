/*
 * Models a ribbon group on a mockup diagram: a grouping element with border, background and
 * secondary colours and an option to show a corner button. The constructor sets its own secondary
 * grey instead of the shared default, and the element offers no content alignment. SaveCore writes
 * four keys after the base data, and LoadCore reads the same keys back through the public setters.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A ribbon group element on a diagram.
	/// </summary>
	public class DiagramRibbonGroup: DiagramGroupingElement, IBorderColorItem, IBackgroundColorItem, ISecondaryColorItem
	{
		
		// Variables
		private Color mBorderColor;
		private Color mBackgroundColor;
		// End Variables
		private Color mSecondaryColor;
		private bool mShowCornerButton;

        #region Constructor

        /// <summary>
        /// Leaves all colours with zero channels and ShowCornerButton false.
        /// </summary>
        internal DiagramRibbonGroup()
        {
        }
        /// <summary>
        /// Unlike the other elements in this set, the secondary colour here is a fixed opaque grey
        /// with red, green and blue each at 120, not DiagramUIElement.DefaultSecondaryColor.
        /// ShowCornerButton is left false.
        /// </summary>
        internal DiagramRibbonGroup(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
			// Init
			this.mBorderColor = DiagramUIElement.DefaultBorderColor;
			this.mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;
			this.mSecondaryColor = Color.FromArgb(255,120,120,120);
		}
        /// <summary>
        /// Creates a new instance of the DiagramRibbonGroup class
		/// </summary>
		public DiagramRibbonGroup(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		#region Public Diagram Methods

		#region Public properties

		#endregion
		#region IBorderColorItem Members
		
		/// <summary>
		/// Border color of the group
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
		#region IBackgroundColorItem Members

		/// <summary>
		/// Background color of the group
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

        #region ShowCornerButton
		
		/// <summary>
		/// Whether to show the corner-button.
		/// </summary>
		[Styling(StylingTypes.CopiedStyling)]
		public bool ShowCornerButton
		{
			get
			{
				return this.mShowCornerButton;
			}
			set
			{
				// This property is marked CopiedStyling rather than All, unlike the colour
				// properties above; the value is a plain bool routed through ChangeProperty.
				this.ChangeProperty<bool>("ShowCornerButton",ref this.mShowCornerButton,value);
			}
		}
        #endregion
        #region DiagramItem overrides



        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // default(ContentAlignment) is zero, which matches none of the named
                // System.Drawing alignments, so no position is offered.
                return  default(ContentAlignment);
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
			context.WriteData("BorderColor",ColorHelper.ToXmlString(this.mBorderColor));
			context.WriteData("BackgroundColor",ColorHelper.ToXmlString(this.mBackgroundColor));
            context.WriteData("SecondaryColor", ColorHelper.ToXmlString(this.mSecondaryColor));
			// The boolean is written as its own type, not as a string, and LoadCore reads it back
			// with ReadBoolean under the same key.
			context.WriteData("ShowCornerButton",this.mShowCornerButton);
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
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
            this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
			this.ShowCornerButton =context.ReadBoolean("ShowCornerButton");
		}
		#endregion
	}

}
