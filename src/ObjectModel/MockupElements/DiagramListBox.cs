/*
 * A list box mockup with scroll bar, background, border and secondary colors and a selected item
 * index. The public constructor sets the defaults. The other two constructors leave the fields at
 * their type defaults. Each value is saved by key after the base element's data and loaded back
 * through its setter, so loading raises change events.
 */
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using ContentAlignment = System.Drawing.ContentAlignment;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramListBox : DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem, IListItem, INotifyPropertyChanged, ISecondaryColorItem
	{
		internal DiagramListBox()
		{ }

		internal DiagramListBox(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{ }

		/// <summary>
		/// Defaults are applied only here, after the base constructor has run.
		/// </summary>
		public DiagramListBox(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{
			this.mBackgroundColor = DefaultBackgroundColor;
			this.mBorderColor = DefaultBorderColor;
			this.mShowScrollBar = true;
			// This goes through the inherited property, not a field, so any handling the base
			// class does on a change applies.
			this.ContentAlignment = ContentAlignment.MiddleLeft;
			// The index starts at -1 in this constructor, which sits below every zero-based item
			// index. The setter does not range-check its value.
			this.mSelectedItemIndex = -1;
			this.mSecondaryColor = DefaultSecondaryColor;
		}

		#region Properties

		[Styling(StylingTypes.All)]
		public bool ShowScrollBar
		{
			get { return mShowScrollBar; }
			set { ChangeProperty("ShowScrollBar", ref mShowScrollBar, value); }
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

		public int SelectedItemIndex
		{
			get { return mSelectedItemIndex; }
			set { ChangeProperty("SelectedItemIndex", ref mSelectedItemIndex, value); }
		}

		[Styling(StylingTypes.All)]
		public Color SecondaryColor
		{
			get { return mSecondaryColor; }
			set { ChangeProperty("SecondaryColor", ref mSecondaryColor, value); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// The flags are combined, so both middle-left and middle-right are reported as allowed.
		/// </summary>
		public override ContentAlignment SupportedContentAlignments
		{
			get { return ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight; }
		}

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("ShowScrollBar", mShowScrollBar);
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("SelectedItemIndex", mSelectedItemIndex);
			context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
		}

		/// <summary>
		/// The read order matches SaveCore, but lookups are by key. Each setter raises a change
		/// event when the loaded value differs from the current one.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			this.ShowScrollBar = context.ReadBoolean("ShowScrollBar");
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.SelectedItemIndex = context.ReadInt32("SelectedItemIndex");
			this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		}

		#endregion

		#region Fields

		private Color mBackgroundColor;
		private bool mShowScrollBar;
		private Color mBorderColor;
		private int mSelectedItemIndex;
		private Color mSecondaryColor;

		#endregion
	}
}
