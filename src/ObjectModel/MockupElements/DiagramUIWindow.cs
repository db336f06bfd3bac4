/*
 * Models a window mockup element with five visibility flags (title buttons, status bar, resize
 * handle), three colours and an optional icon, built on the grouping element it derives from.
 * Every public setter passes through the base ChangeProperty helper along with the property name.
 * The IImageItem image is just another route to the same icon. SaveCore writes the base data first
 * and then each setting under its own key, and LoadCore reads them back in the same order through
 * the public setters. Colours are stored as strings through ColorHelper, and the icon through
 * ImageHelper.
 */
using System.Drawing;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	//--------------------------------------------------------------------------
	public class DiagramUIWindow : DiagramGroupingElement, IBackgroundColorItem, IBorderColorItem, IImageItem, ISecondaryColorItem
	//--------------------------------------------------------------------------
	{
		// Member variables
		bool mShowMinimize;
		bool mShowMaximize;
		bool mShowClose;
		bool mShowStatusBar;
		bool mShowResizeHandle;
		Color mBackgroundColor;
		/// <summary>
		/// The icon never gets a default, so a new window has no icon until one is assigned, and
		/// while it stays null SaveCore writes no Icon entry at all.
		/// </summary>
		ImageSource mIcon;
		Color mBorderColor;
		Color mSecondaryColor;

		//----------------------------------------------------------------------
		internal DiagramUIWindow()
		//----------------------------------------------------------------------
		{
		}
    
		//----------------------------------------------------------------------
		internal DiagramUIWindow(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		//----------------------------------------------------------------------
		{		
			// This is set before the defaults, and SupportedContentAlignments below offers only
			// DiagramItem.TopContentAlignments, so alignment choices stay among the top ones.
			this.ContentAlignment = ContentAlignment.TopLeft;

			// Set defaults
			mBackgroundColor = DefaultBackgroundColor;
			// Defaults are applied only on this path; the parameterless constructor leaves every
			// flag false, each colour at default(Color) and the icon null, so anything built that
			// way relies on LoadCore to fill them.
			mBorderColor = DefaultBorderColor;
			mShowMinimize = true;
			mShowMaximize = true;
			mShowClose = true;
			mShowStatusBar = true;
			mShowResizeHandle = true;
			mSecondaryColor = DefaultSecondaryColor;
		}

		//----------------------------------------------------------------------
		public DiagramUIWindow(DiagramInfo diagramInfo)
			: this (diagramInfo, true)
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		//----------------------------------------------------------------------
		{
			get { return mBackgroundColor; }
			// The field is passed by reference so the base helper can assign it, and the string is
			// the only thing tying the change to this property; it matches the key SaveCore uses.
			set { this.ChangeProperty<Color>("BackgroundColor", ref mBackgroundColor, value); }
		}

		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public bool ShowMinimize
		//----------------------------------------------------------------------
		{
			get { return mShowMinimize; }
			set { this.ChangeProperty<bool>("ShowMinimize", ref mShowMinimize, value); }
		}

		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public bool ShowMaximize
		//----------------------------------------------------------------------
		{
			get { return mShowMaximize; }
			set { this.ChangeProperty<bool>("ShowMaximize", ref mShowMaximize, value); }
		}

		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public bool ShowClose
		//----------------------------------------------------------------------
		{
			get { return mShowClose; }
			set { this.ChangeProperty<bool>("ShowClose", ref mShowClose, value); }
		}

		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public bool ShowStatusBar
		//----------------------------------------------------------------------
		{
			get { return mShowStatusBar; }
			set { this.ChangeProperty<bool>("ShowStatusBar", ref mShowStatusBar, value); }
		}

		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public bool ShowResizeHandle
		//----------------------------------------------------------------------
		{
			get { return mShowResizeHandle; }
			set { this.ChangeProperty<bool>("ShowResizeHandle", ref mShowResizeHandle, value); }
		}

		//----------------------------------------------------------------------
		public ImageSource Icon
		//----------------------------------------------------------------------
		{
			// Unlike the other settings, the icon carries no Styling attribute.
			get { return mIcon; }
			set { this.ChangeProperty<ImageSource>("Icon", ref mIcon, value); }
		}

		//----------------------------------------------------------------------
		ImageSource IImageItem.Image
		//----------------------------------------------------------------------
		{
			// This is an explicit interface member whose reads and writes go through Icon, so a
			// change made via IImageItem takes the same ChangeProperty step.
			get { return this.Icon; }
			set { this.Icon = value; }
		}

		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public Color BorderColor
		//----------------------------------------------------------------------
		{
			get { return mBorderColor; }
			set { this.ChangeProperty<Color>("BorderColor", ref mBorderColor, value); }
		}
		
		//----------------------------------------------------------------------
		[Styling(StylingTypes.All)]
		public Color SecondaryColor
		//----------------------------------------------------------------------
		{
			get { return mSecondaryColor; }
			set { this.ChangeProperty<Color>("SecondaryColor", ref mSecondaryColor, value); }
		}

		//----------------------------------------------------------------------
		public override ContentAlignment SupportedContentAlignments
		//----------------------------------------------------------------------
		{
			get { return DiagramItem.TopContentAlignments; }
		}

		//----------------------------------------------------------------------
		internal override void SaveCore(IDnaSerializationContext context)
		//----------------------------------------------------------------------
		{
			// Save base stuff
			base.SaveCore(context);

			// Save settings
			context.WriteData("ShowMinimize", mShowMinimize);
			context.WriteData("ShowMaximize", mShowMaximize);
			context.WriteData("ShowClose", mShowClose);
			context.WriteData("ShowStatusBar", mShowStatusBar);
			context.WriteData("ShowResizeHandle", mShowResizeHandle);
			// Colours are stored as text and LoadCore turns them back with
			// ColorHelper.FromXmlString, so both helpers must agree on the format.
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			
			// Nothing is written when the icon is null; on load ReadImage then finds no Icon entry
			// and returns null, so an absent icon round-trips as null.
			ImageHelper.WriteImage(context, mIcon, "Icon");
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
		}

		//----------------------------------------------------------------------
		internal override void LoadCore(IDnaDeserializationContext context)
		//----------------------------------------------------------------------
		{
			// Load base stuff
			base.LoadCore(context);

			// Load settings
			this.ShowMinimize = context.ReadBoolean("ShowMinimize");
			// Values go through the property setters rather than the fields, so each one passes
			// ChangeProperty, and base.LoadCore runs first to mirror the order in SaveCore.
			this.ShowMaximize = context.ReadBoolean("ShowMaximize");
			this.ShowClose = context.ReadBoolean("ShowClose");
			this.ShowStatusBar = context.ReadBoolean("ShowStatusBar");
			this.ShowResizeHandle = context.ReadBoolean("ShowResizeHandle");
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.Icon = ImageHelper.ReadImage(context, "Icon");
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		}
    
	}
}
