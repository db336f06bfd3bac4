/*
 * A menu mockup with background and border colors and a selected item index. It reports that it
 * cannot be resized in either direction. Only the public constructor sets the default colors,
 * middle-left alignment and an index of -1. Its three values are saved by key after the base
 * element's data, and they are loaded back through their setters.
 */
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using ContentAlignment = System.Drawing.ContentAlignment;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramMenu : DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem, IListItem, INotifyPropertyChanged
	{
		internal DiagramMenu()
		{ }

		internal DiagramMenu(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{ }

		/// <summary>
		/// The defaults apply only to menus built with this constructor. The internal constructors
		/// leave the colors zeroed and the index at 0.
		/// </summary>
		public DiagramMenu(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{
			this.mBackgroundColor = DefaultBackgroundColor;
			this.mBorderColor = DefaultBorderColor;
			this.ContentAlignment = ContentAlignment.MiddleLeft;
			this.mSelectedItemIndex = -1;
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

		#endregion

		#region Methods

		public override ContentAlignment SupportedContentAlignments
		{
			get { return ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight; }
		}

		/// <summary>
		/// Horizontal and vertical sizing are both reported as not allowed.
		/// </summary>
		public override bool AllowHorizontalSizing { get { return false; } }

		public override bool AllowVerticalSizing { get { return false; } }

		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("SelectedItemIndex", mSelectedItemIndex);
		}

		/// <summary>
		/// Each loaded value goes through its setter, so it raises a change event if it differs.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.SelectedItemIndex = context.ReadInt32("SelectedItemIndex");
		}

		#endregion

		#region Fields

		private Color mBackgroundColor;
		private Color mBorderColor;
		private int mSelectedItemIndex;

		#endregion
	}
}
