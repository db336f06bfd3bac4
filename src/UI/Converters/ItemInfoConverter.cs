/*
 * Builds the clickable item objects of a mockup element for its node template: one TabItemInfo per
 * tab of a tabbed element, one DataGridInfo (rows and cells) for a data grid, and one
 * ListBoxItemInfo per line of another list element. Each line of the element's text is one item;
 * the model's own parsers strip the image prefix, the grid's cell markers and the tree's depth and
 * collapsed markers. Values: [0] the element, [1] its Text (only so that a text change rebuilds),
 * [2] the DiagramControl (null outside a diagram, so clicks do nothing).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a mockup element and its diagram to the item objects its template shows.
	/// </summary>
	public class ItemInfoConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length < 3)
				return null;
			DiagramControl diagram = values[2] as DiagramControl;

			DiagramDataGrid grid = values[0] as DiagramDataGrid;
			if (grid != null)
				return createGridInfo(grid, diagram);

			DiagramTabbedParent tabbed = values[0] as DiagramTabbedParent;
			if (tabbed != null)
				return createTabs(tabbed, diagram);

			IListItem list = values[0] as IListItem;
			if (list != null)
				return createListItems(list, ((DiagramItem)list).Text, diagram, list is DiagramTreeView);

			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static TabItemInfo[] createTabs(DiagramTabbedParent control, DiagramControl diagram)
		{
			List<TabItemInfo> tabs = new List<TabItemInfo>();
			foreach (string part in DiagramTextHelper.SplitMultitext(control.Text))
			{
				string text = part;
				ImageSource image = DiagramTextHelper.GetPrefixImage(ref text);
				tabs.Add(new TabItemInfo(control, diagram, text, image, tabs.Count));
			}
			return tabs.ToArray();
		}

		/// <summary>
		/// A tree line is indented by its depth, and the lines under a collapsed line are left out;
		/// every item keeps its line index. Once a line has an image, every item reserves room for one.
		/// </summary>
		private static ListBoxItemInfo[] createListItems(IListItem control, string controlText, DiagramControl diagram, bool isTree)
		{
			List<ListBoxItemInfo> items = new List<ListBoxItemInfo>();
			bool anyImage = false;
			int index = 0;
			int collapsedDepth = -1;
			foreach (string line in DiagramTextHelper.SplitMultitext(controlText))
			{
				string text = line;
				int depth = 0;
				if (isTree)
				{
					depth = DiagramTreeView.GetItemDepth(ref text);
					bool collapsed = DiagramTreeView.GetShowItemCollapsed(ref text);
					if (collapsedDepth >= 0 && depth > collapsedDepth)
					{
						index++;
						continue;
					}
					collapsedDepth = collapsed ? depth : -1;
				}
				ImageSource image = DiagramTextHelper.GetPrefixImage(ref text);
				if (image != null && !anyImage)
				{
					anyImage = true;
					foreach (ListBoxItemInfo item in items)
						item.SetAnyImage();
				}
				items.Add(new ListBoxItemInfo(control, diagram, new string(' ', depth * 4) + text, image, anyImage, index, Properties.Resources.Diagram_Overlay_ToggleListBoxItem));
				index++;
			}
			return items.ToArray();
		}

		private static DataGridInfo createGridInfo(DiagramDataGrid control, DiagramControl diagram)
		{
			DataGridInfo info = new DataGridInfo(control, diagram);
			string[] lines = DiagramTextHelper.SplitMultitext(control.Text).ToArray();
			DataGridItemInfo[] rows = new DataGridItemInfo[lines.Length];
			int columnCount = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				rows[i] = new DataGridItemInfo(info, i);
				List<DataGridColumnInfo> cells = new List<DataGridColumnInfo>();
				foreach (string cell in DiagramDataGrid.SplitColumns(lines[i]))
				{
					bool? isChecked = DiagramDataGrid.GetItemCheckBoxState(cell);
					if (isChecked.HasValue)
					{
						cells.Add(new DataGridCheckBoxColumn(rows[i], cells.Count, isChecked.Value));
					}
					else
					{
						string text = cell;
						ImageSource image = DiagramTextHelper.GetPrefixImage(ref text);
						bool showDropDown = DiagramDataGrid.GetShowDropDown(ref text);
						cells.Add(new DataGridTextColumn(rows[i], cells.Count, text, image, showDropDown));
					}
				}
				rows[i].Init(cells.ToArray());
				columnCount = Math.Max(columnCount, cells.Count);
			}
			info.Init(rows, columnCount);
			return info;
		}
	}
}
