/*
 * Models a ribbon on a mockup diagram, built on the tabbed-parent base and adding an image and a
 * secondary colour. New ribbons start with the first library image and the shared default
 * secondary colour. SaveCore and LoadCore call the base first and then handle SecondaryColor and
 * Image, through ColorHelper and ImageHelper, in the same order.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A ribbon
	/// </summary>
	public class DiagramRibbon: DiagramTabbedParent, ISecondaryColorItem, IImageItem
	{
		
		// Variables
		private ImageSource mImage;
        // End Variables
        private Color mSecondaryColor;

        #region Constructor

        internal DiagramRibbon()
        {
		}
        /// <summary>
        /// A new ribbon takes ImageLibrary.Images[0], so the library is assumed to hold a first
        /// image when this runs; the parameterless constructor leaves Image null.
        /// </summary>
        internal DiagramRibbon(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
			// Init
			this.mImage = ImageLibrary.Images[0];
            this.mSecondaryColor = DiagramUIElement.DefaultSecondaryColor;
        }
        /// <summary>
        /// Creates a new instance of the DiagramRibbon class
		/// </summary>
		public DiagramRibbon(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		#region Public Diagram Methods

		#region Public properties

		
        #region Image
		
		/// <summary>
		/// Image to display on the ribbon.
		/// </summary>
		public ImageSource Image
		{
			get
			{
				return this.mImage;
			}
			set
			{
				this.ChangeProperty<ImageSource>("Image",ref this.mImage,value);
			}
        }
        #endregion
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
                // Only the two top corners are offered as content positions.
                return ContentAlignment.TopLeft | ContentAlignment.TopRight;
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
            context.WriteData("SecondaryColor", ColorHelper.ToXmlString(this.mSecondaryColor));
			ImageHelper.WriteImage(context, this.mImage, "Image");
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
			// The image is read back under the same key it was written with, through ImageHelper
			// rather than a plain string read.
			this.Image = ImageHelper.ReadImage(context, "Image");
		}
		#endregion
	}
}
