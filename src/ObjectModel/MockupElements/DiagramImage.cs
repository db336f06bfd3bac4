/*
 * Mockup image: a bordered item that holds an image and a background color and reports support for
 * routing. New images start with the first library image and a transparent background; both values
 * are saved after the base data.
 */
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramImage : DiagramBorderedItem, IImageItem, IBackgroundColorItem
	{
		private ImageSource mImage;
		private Color mBackgroundColor;

		#region Constructors

		internal DiagramImage()
		{
		}

		internal DiagramImage(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			// Needs ImageLibrary.Images to have at least one entry; otherwise the index throws.
			mImage = ImageLibrary.Images[0];
			mBackgroundColor = Colors.Transparent;
		}

		public DiagramImage(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{
		}

		#endregion

		#region Public Properties

		public ImageSource Image
		{
			get
			{
				return mImage;
			}
			set
			{
				ChangeProperty("Image", ref mImage, value);
			}
		}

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

		public override bool SupportsRouting
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region Overridden Methods

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);
			ImageHelper.WriteImage(context, mImage, "Image");
			// Written as an XML color string and parsed back with ColorHelper in LoadCore.
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
		}

		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);
			mImage = ImageHelper.ReadImage(context, "Image");
			BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
		}
		#endregion




	}
}
