/*
 * Models a tree view on a mockup diagram, with colours, a scroll bar switch and a selected item
 * index. It also supplies the static parsers that read an item's indent depth and collapsed mark
 * from its text. Callers strip markup in order: GetItemDepth removes the leading '>' characters,
 * then GetShowItemCollapsed looks for a '+' at what is then the first position. SaveCore writes
 * five keys after the base data, and LoadCore reads them back through the public setters.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A tree view element on a diagram.
	/// </summary>
	public class DiagramTreeView: DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem, IListItem, INotifyPropertyChanged, ISecondaryColorItem
	{
		// Constants, readonly
		private const char IndentCharacter = '>';
		/// <summary>
		/// Each leading '&gt;' counts as one level, and a single '+' after them marks the item
		/// collapsed; both are matched as exact characters.
		/// </summary>
		private const char CollapsedCharacter = '+';
		// End Constants, readonly
		
		// Variables
		private Color mBackgroundColor;
		private bool mShowScrollBar;
		private Color mBorderColor;
		private int mSelectedItemIndex;
		// End Variables
        private Color mSecondaryColor;

        #region Constructor

        internal DiagramTreeView()
        {
        }
        /// <summary>
        /// Unlike the other elements, this constructor sets no defaults; they are set in the public
        /// constructor below. An instance made through this one keeps SelectedItemIndex 0,
        /// ShowScrollBar false and all-zero colours.
        /// </summary>
        internal DiagramTreeView(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
		}
        /// <summary>
        /// Creates a new instance of the DiagramTreeView class
		/// </summary>
		public DiagramTreeView(DiagramInfo diagramInfo):this(diagramInfo,true)
		{
			// Init
			this.mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;
			this.mBorderColor = DiagramUIElement.DefaultBorderColor;
			this.mShowScrollBar = true;
			this.ContentAlignment = ContentAlignment.MiddleLeft;
			// The selection starts at -1. The setter accepts any int, and nothing here checks it
			// against the items.
			this.mSelectedItemIndex = -1;
            this.mSecondaryColor = DiagramUIElement.DefaultSecondaryColor;
		}

        #endregion

        #region Public Diagram Item Members


        /// <summary>
        /// This property has no Styling attribute, unlike the colours.
        /// </summary>
        public bool ShowScrollBar
        {
			get
			{
				return this.mShowScrollBar;
			}
			set
			{
				this.ChangeProperty<bool>("ShowScrollBar",ref this.mShowScrollBar,value);
			}
        }
        #endregion
        #region IBackgroundColorItem Members

        /// <summary>
        /// Background color of the tree view.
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
		/// Border color of the tree view.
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
		#region IListItem Members

        /// <summary>
        /// Gets or sets the index of the selected item.
        /// </summary>
        public int SelectedItemIndex
		{
			get
			{
				return this.mSelectedItemIndex;
			}
			set
			{
				this.ChangeProperty<int>("SelectedItemIndex", ref this.mSelectedItemIndex, value);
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

        #region Public import/export static members

        /// <summary>
		/// Returns the depth of the specified item, by removing the > characters.
		/// </summary>
        /// <param name="itemText"></param>
        /// <returns></returns>
		public static int GetItemDepth(ref string itemText)
		{
			// For example, ">>+Node" returns 2 and leaves "+Node". Null returns 0 with the
			// reference untouched, and text made only of '>' characters becomes empty.
			if(itemText == null ) return 0;

			int pos = 0;
			int depth = 0;
			while(pos < itemText.Length && itemText[pos] == IndentCharacter)
			{
				pos ++;
				depth ++;
			}
			itemText = itemText.Substring(pos);
			return depth;

		}

		/// <summary>
		/// Returns whether the item is collapsed, by parsing the + character after any > characters.
		/// </summary>
		public static bool GetShowItemCollapsed(ref string itemText)
		{
			if(itemText == null ) return false;

			int pos = 0;
			bool isCollapsed = false;
			// Only the first character is checked and at most one '+' is stripped, so GetItemDepth
			// must run first. On ">+Node" alone this returns false and leaves the text unchanged.
			if(pos < itemText.Length && itemText[pos] == CollapsedCharacter)
			{
				pos ++;
				isCollapsed = true;
			}
			itemText = itemText.Substring(pos);
			return isCollapsed;

        }

        #endregion
        #region DiagramItem overrides



        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // Only the middle left and middle right positions are offered; the MiddleLeft
                // default set in the public constructor is one of them.
                return  ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight;
            }
        }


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
			context.WriteData("ShowScrollBar",this.mShowScrollBar);
			context.WriteData("BackgroundColor",ColorHelper.ToXmlString(this.mBackgroundColor));
			context.WriteData("BorderColor",ColorHelper.ToXmlString(this.mBorderColor));
			// Stored as an int and read back with ReadInt32, so the starting value of -1
			// round-trips.
			context.WriteData("SelectedItemIndex",this.mSelectedItemIndex);
            context.WriteData("SecondaryColor", ColorHelper.ToXmlString(this.mSecondaryColor));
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
			this.ShowScrollBar = context.ReadBoolean("ShowScrollBar");
			// The colour keys and the ShowScrollBar key must match those written in SaveCore.
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			this.SelectedItemIndex =context.ReadInt32("SelectedItemIndex");
            this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		}
        #endregion
	}
}
