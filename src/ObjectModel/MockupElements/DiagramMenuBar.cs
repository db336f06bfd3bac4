/*
 * A menu bar mockup with background, border and secondary colors and a selected item index. It
 * stores the same values as the list box but has no scroll bar flag. The public constructor sets
 * the defaults, and the internal constructors leave the fields at their type defaults. Its four
 * values are saved by key after the base element's data and loaded back through their setters.
 */
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using ContentAlignment = System.Drawing.ContentAlignment;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramMenuBar : DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem, IListItem, INotifyPropertyChanged, ISecondaryColorItem
	{
		internal DiagramMenuBar()
		{ }

		internal DiagramMenuBar(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{ }

		/// <summary>
		/// The index starts at -1 and the colors take the shared defaults. These defaults are
		/// applied only when this constructor is used.
		/// </summary>
		public DiagramMenuBar(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{
			this.mBackgroundColor = DefaultBackgroundColor;
			this.mBorderColor = DefaultBorderColor;
			this.ContentAlignment = ContentAlignment.MiddleLeft;
			this.mSelectedItemIndex = -1;
			this.mSecondaryColor = DefaultSecondaryColor;
		}

		#region Properties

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
		/// Content may be aligned middle-left or middle-right, since both flags are set.
		/// </summary>
		public override ContentAlignment SupportedContentAlignments
		{
			get { return ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight; }
		}

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("SelectedItemIndex", mSelectedItemIndex);
			context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
		}

		/// <summary>
		/// Keys match those written by SaveCore. Each setter raises a change event when the value
		/// differs.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.SelectedItemIndex = context.ReadInt32("SelectedItemIndex");
			this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		}

		#endregion

		#region Fields
		private Color mBackgroundColor;
		private Color mBorderColor;
		private int mSelectedItemIndex;
		private Color mSecondaryColor;

		#endregion
	}
}
