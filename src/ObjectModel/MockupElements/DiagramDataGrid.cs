/*
 * A data grid element whose flags control the scroll bar, grid lines, row and column headers and
 * alternating row colours, together with a selected row index and three colours. Static helpers
 * parse the grid's cell text: SplitColumns breaks a row into cells on single semicolons, and
 * GetItemCheckBoxState and GetShowDropDown read the check-box and drop-down markers from a cell.
 * Instance state is changed through ChangeProperty and is saved and loaded after the base
 * element's data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramDataGrid : DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem, IListItem, INotifyPropertyChanged, ISecondaryColorItem
	{
		#region vars
		private int mSelectedItemIndex;
		private Color mBackgroundColor;
		private Color mBorderColor;
		private Color mSecondaryColor;
		private bool mShowScrollBar;
		private bool mShowHorizontalGridLines;
		private bool mShowVerticalGridLines;
		private bool mShowRowHeaders;
		private bool mShowColumnHeaders;
		private bool mAlternateRowColors;
		#endregion

		#region static methods
		/// <summary>
		/// Built once on first use by ensureColumnSplitterRegex and shared by every call to
		/// SplitColumns.
		/// </summary>
		private static Regex mColumnSplitterRegex;
		private const string DropDownMarker = "(v)";
		private const string CheckBoxCheckedMarker = "(+)";
		private const string CheckBoxUncheckedMarker = "(-)";

		/// <summary>
		/// Runs lazily as an iterator, so nothing is checked or built until enumeration. A doubled
		/// semicolon stands for a literal one: "a;;b;c" yields "a;b" and "c". Null or empty text
		/// yields one empty cell.
		/// </summary>
		public static IEnumerable<string> SplitColumns(string rowText)
		{
			if (string.IsNullOrEmpty(rowText))
			{
				yield return string.Empty;
			}
			else
			{
				ensureColumnSplitterRegex();

				// A leading single semicolon means the first cell is empty: ";x" yields "" and
				// "x", and ";" alone yields two empty cells, while ";;x" is an escaped semicolon
				// and yields ";x".
				if (rowText.StartsWith(";"))
				{
					if (rowText.Length == 1)
					{
						yield return string.Empty;
						yield return string.Empty;
						yield break;
					}

					if (rowText[1] != ';')
						yield return string.Empty;
				}

				// Each match is a run of non-semicolons or doubled semicolons, so a lone semicolon
				// only separates; a trailing separator adds no empty cell, and "a;" yields only
				// "a".
				Match match = mColumnSplitterRegex.Match(rowText);
				while (match != null && match.Success)
				{
					yield return match.Value.Replace(";;", ";");
					match = match.NextMatch();
				}
			}
		}
		/// <summary>
		/// Matches the whole cell text against the markers, ignoring case: "(+)" gives true, "(-)"
		/// gives false, and anything else, including null or a marker with spaces around it, gives
		/// null.
		/// </summary>
		public static bool? GetItemCheckBoxState(string itemText)
		{
			if (string.Compare(itemText, CheckBoxCheckedMarker, StringComparison.OrdinalIgnoreCase) == 0)
				return true;
			if (string.Compare(itemText, CheckBoxUncheckedMarker, StringComparison.OrdinalIgnoreCase) == 0)
				return false;
			return null;
		}
		/// <summary>
		/// Strips a trailing "(v)" in any case from the caller's string and reports whether it was
		/// there: "Country(v)" becomes "Country" and returns true, while null or unmarked text is
		/// left as is and returns false.
		/// </summary>
		public static bool GetShowDropDown(ref string itemText)
		{
			if (itemText == null)
				return false;
			if (itemText.EndsWith(DropDownMarker, StringComparison.OrdinalIgnoreCase))
			{
				itemText = itemText.Substring(0, itemText.Length - DropDownMarker.Length);
				return true;
			}
			return false;
		}
		private static void ensureColumnSplitterRegex()
		{
			if (mColumnSplitterRegex == null)
				mColumnSplitterRegex = new Regex(@"([^;]|;;)+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		} 
		#endregion

		#region constructors
		internal DiagramDataGrid() 
			: base() { }
		internal DiagramDataGrid(DiagramInfo diagramInfo, bool isNew) 
			: base(diagramInfo, isNew)
		{ }
		/// <summary>
		/// Defaults are set only here, after the chained constructor, so objects made through the
		/// internal constructors keep false flags and a SelectedItemIndex of 0 instead of these
		/// values.
		/// </summary>
		public DiagramDataGrid(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{
			mSelectedItemIndex = -1;
			mBackgroundColor = DefaultBackgroundColor;
			mBorderColor = DefaultBorderColor;
			mSecondaryColor = DefaultSecondaryColor;
			mShowScrollBar = true;
			mShowHorizontalGridLines = true;
			mShowVerticalGridLines = true;
			mShowRowHeaders = true;
			mShowColumnHeaders = true;
			mAlternateRowColors = true;
		} 
		#endregion

		#region properties
		/// <summary>
		/// Any int is accepted and saved as given; no range check is made here.
		/// </summary>
		public int SelectedItemIndex
		{
			get { return mSelectedItemIndex; }
			set { ChangeProperty("SelectedItemIndex", ref mSelectedItemIndex, value); }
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
		[Styling(StylingTypes.All)]
		public Color SecondaryColor
		{
			get { return mSecondaryColor; }
			set { ChangeProperty("SecondaryColor", ref mSecondaryColor, value); }
		}
		[Styling(StylingTypes.All)]
		public bool ShowScrollBar
		{
			get { return mShowScrollBar; }
			set { ChangeProperty("ShowScrollBar", ref mShowScrollBar, value); }
		}
		[Styling(StylingTypes.All)]
		public bool ShowHorizontalGridLines
		{
			get { return mShowHorizontalGridLines; }
			set { ChangeProperty("ShowHorizontalGridLines", ref mShowHorizontalGridLines, value); }
		}
		[Styling(StylingTypes.All)]
		public bool ShowVerticalGridLines
		{
			get { return mShowVerticalGridLines; }
			set { ChangeProperty("ShowVerticalGridLines", ref mShowVerticalGridLines, value); }
		}
		[Styling(StylingTypes.All)]
		public bool ShowRowHeaders
		{
			get { return mShowRowHeaders; }
			set { ChangeProperty("ShowRowHeaders", ref mShowRowHeaders, value); }
		}
		[Styling(StylingTypes.All)]
		public bool ShowColumnHeaders
		{
			get { return mShowColumnHeaders; }
			set { ChangeProperty("ShowColumnHeaders", ref mShowColumnHeaders, value); }
		}
		[Styling(StylingTypes.All)]
		public bool AlternateRowColors
		{
			get { return mAlternateRowColors; }
			set { ChangeProperty("AlternateRowColors", ref mAlternateRowColors, value); }
		}
		public override System.Drawing.ContentAlignment SupportedContentAlignments
		{
			get { return 0; }
		} 
		#endregion

		#region xml methods
		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("SelectedItemIndex", mSelectedItemIndex);
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
			context.WriteData("ShowScrollBar", mShowScrollBar);
			context.WriteData("ShowHorizontalGridLines", mShowHorizontalGridLines);
			context.WriteData("ShowVerticalGridLines", mShowVerticalGridLines);
			context.WriteData("ShowRowHeaders", mShowRowHeaders);
			context.WriteData("ShowColumnHeaders", mShowColumnHeaders);
			context.WriteData("AlternateRowColors", mAlternateRowColors);
		}
		/// <summary>
		/// Reads the ten values under the keys SaveCore writes, each through its setter and so
		/// through ChangeProperty.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			SelectedItemIndex = context.ReadInt32("SelectedItemIndex");
			BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
			ShowScrollBar = context.ReadBoolean("ShowScrollBar");
			ShowHorizontalGridLines = context.ReadBoolean("ShowHorizontalGridLines");
			ShowVerticalGridLines = context.ReadBoolean("ShowVerticalGridLines");
			ShowRowHeaders = context.ReadBoolean("ShowRowHeaders");
			ShowColumnHeaders = context.ReadBoolean("ShowColumnHeaders");
			AlternateRowColors = context.ReadBoolean("AlternateRowColors");
		} 
		#endregion
	}
}
