/*
 * Holds the state shared by button-like elements: a checked flag, an auto-size flag, and
 * background and border colours, each changed through ChangeProperty under its own name.
 * Subclasses extend SaveCore and LoadCore after calling the base, so these values always come
 * first in the document.
 */
using System.Linq;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public abstract class DiagramButtonBase : DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ISelectableItem, ICanEnableItem, IAutoSizeItem
	{
		#region vars
		private bool mIsChecked;
		private bool mAutoSize;
		private Color mBackgroundColor;
		private Color mBorderColor;
		#endregion

		#region constructors
		internal DiagramButtonBase() 
			: base() { }
		/// <summary>
		/// Only the border colour gets a default here; the background colour keeps its type default
		/// until a subclass constructor sets it.
		/// </summary>
		internal DiagramButtonBase(DiagramInfo diagramInfo, bool isNew) 
			: base(diagramInfo, isNew)
		{
			mBorderColor = DefaultBorderColor;
		}
		#endregion

		#region properties
		public bool IsChecked
		{
			get { return mIsChecked; }
			set { ChangeProperty("IsChecked", ref mIsChecked, value); }
		}
		/// <summary>
		/// Selecting through ISelectableItem checks the element, so both names share one field and
		/// one change path.
		/// </summary>
		bool ISelectableItem.IsSelected
		{
			get { return IsChecked; }
			set { IsChecked = value; }
		}
		[Styling(StylingTypes.AutomaticStyling)]
		public bool AutoSize
		{
			get { return mAutoSize; }
			set { ChangeProperty("AutoSize", ref mAutoSize, value); }
		}

		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
			set { ChangeProperty("BackgroundColor", ref mBackgroundColor, value); }
		}
		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get { return mBorderColor; }
			set { ChangeProperty("BorderColor", ref mBorderColor, value); }
		}
		#endregion

		#region xml methods
		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("IsChecked", mIsChecked);
			context.WriteData("AutoSize", mAutoSize);
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
		}
		/// <summary>
		/// Loads through the property setters, not the fields, so a load takes the same
		/// ChangeProperty path as an edit; the keys must match those written in SaveCore.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			IsChecked = context.ReadBoolean("IsChecked");
			AutoSize = context.ReadBoolean("AutoSize");
			BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
		}
		#endregion
	}
}
