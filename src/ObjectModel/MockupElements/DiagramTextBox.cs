/*
 * Models a text box on a mockup diagram, with background and border colours, an optional image, an
 * image alignment and an auto-size switch. It reports that vertical sizing is not allowed, limits
 * text to the shared middle alignments, and supports horizontal image alignment only. SaveCore
 * writes five keys after the base data. LoadCore reads the same keys back through the public
 * setters, parsing the alignment from its enum name.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A text box element on a diagram.
	/// </summary>
	public class DiagramTextBox: DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem, IImageItem, IImageAlignmentItem, IAutoSizeItem
	{
		
		// Variables
		private ImageSource mImage;
		private ImageAlignment mImageAlignment;
		private bool mAutoSize;
		private Color mBackgroundColor;
		private Color mBorderColor;
		// End Variables

        #region Constructor

        internal DiagramTextBox()
        {
        }
        /// <summary>
        /// Image stays null, AutoSize false and ImageAlignment at the enum's default until they are
        /// set; text starts at MiddleLeft.
        /// </summary>
        internal DiagramTextBox(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
			// Init
			this.mBorderColor = DiagramUIElement.DefaultBorderColor;
			this.mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;
			this.ContentAlignment = ContentAlignment.MiddleLeft;
		}
        /// <summary>
        /// Creates a new instance of the DiagramTextBox class
		/// </summary>
		public DiagramTextBox(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		#region Public Diagram Methods

		#region Public properties

		
        #region Image
		
		/// <summary>
		/// Image to display next to/behind the text.
		/// </summary>
		public ImageSource Image
		{
			get
			{
				return this.mImage;
			}
			set
			{
				// Image has no Styling attribute, unlike the colours and the alignment.
				this.ChangeProperty<ImageSource>("Image",ref this.mImage,value);
			}
        }
        #endregion

        #region ImageAlignment

        /// <summary>
        /// Specifies the alignment of the image on the text box
        /// </summary>
        [Styling(StylingTypes.All)]
        public ImageAlignment ImageAlignment
        {
            get
            {
                return this.mImageAlignment;
            }
            set
            {
                this.ChangeProperty<ImageAlignment>("ImageAlignment", ref this.mImageAlignment, value);
            }
        }
        #endregion
        #region AutoSize
		
		/// <summary>
		/// Indicates whether to automatically size the text box size to fit the text.
		/// </summary>
		[Styling(StylingTypes.AutomaticStyling)]
		public bool AutoSize
		{
			get
			{
				return this.mAutoSize;
			}
			set
			{
				// AutoSize uses AutomaticStyling rather than All, so it falls in a different
				// styling group than the colours and the alignment.
				this.ChangeProperty<bool>("AutoSize",ref this.mAutoSize,value);
			}
		}
		#endregion
		#endregion
		#region IBackgroundColorItem Members

		/// <summary>
		/// Background color of the text box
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
		/// Border color of the text box.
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
                return DiagramItem.MiddleContentAlignments;
            }
        }
        public override bool AllowVerticalSizing
        {
            get
            {
                // Returning false reports that the element may not be sized vertically.
                return false;
            }
        }


        #endregion
        #region IImageAlignmentItem Members

        public bool SupportsHorizontalImageAlignments
        {
            get
            {
                // Only horizontal image alignments are reported as supported;
                // SupportsVerticalImageAlignments below returns false.
                return true;
            }
        }

        public bool SupportsVerticalImageAlignments
        {
            get
            {
                return false;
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
			context.WriteData("AutoSize",this.mAutoSize);
			context.WriteData("BackgroundColor",ColorHelper.ToXmlString(this.mBackgroundColor));
			context.WriteData("BorderColor",ColorHelper.ToXmlString(this.mBorderColor));
			// ImageHelper writes the image under the key Image, and LoadCore reads it back with
			// ImageHelper.ReadImage.
			ImageHelper.WriteImage(context,this.mImage, "Image");
			// The alignment is stored as its enum member name through ToString, so a saved
			// document depends on the member names staying as they are.
			context.WriteData("ImageAlignment",this.mImageAlignment.ToString());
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
			this.AutoSize = context.ReadBoolean("AutoSize");
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.Image = ImageHelper.ReadImage(context,"Image");
			// Enum.Parse is case-sensitive here and throws ArgumentException if the stored name
			// matches no ImageAlignment member.
			this.ImageAlignment = (ImageAlignment)Enum.Parse(typeof(ImageAlignment), context.ReadString("ImageAlignment"));
		}
		#endregion
	}
}
