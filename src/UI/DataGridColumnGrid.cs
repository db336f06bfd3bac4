/*
 * Lays out child cells in a table, using each child's Grid.Row and Grid.Column values as its cell
 * position. MeasureOverride measures every child, makes each column as wide as its widest cell and
 * each row as tall as its tallest cell, and spreads any spare width evenly over the columns. It
 * then stores one rectangle per child in mChildRects. ArrangeOverride only places children at
 * those stored rectangles, so a measure pass must run before it does anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class DataGridColumnGrid : Panel
	{
		public DataGridColumnGrid()
		{
		}

		/// <summary>
		/// Arranges from the rectangles that the last measure pass stored. If that pass stored
		/// none, or the number of children has changed since then, it falls back to the base Panel
		/// arrange.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			if (mChildRects != null && mChildRects.Length == this.InternalChildren.Count)
			{
				double width = 0;
				double height = 0;
				for (int i = 0; i < mChildRects.Length; i++)
				{
					this.InternalChildren[i].Arrange(mChildRects[i]);
					// The size returned is the outer edge of all the cells, not finalSize.
					width = Math.Max(width, mChildRects[i].Right);
					height = Math.Max(height, mChildRects[i].Bottom);
				}
				return new Size(width, height);
			}
			return base.ArrangeOverride(finalSize);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// Cleared first, so that a measure pass which places nothing leaves ArrangeOverride on
			// its fallback path.
			mChildRects = null;

			// An infinite available size is counted as zero, so in an unbounded direction nothing
			// extra is spread and the panel reports only what its content needs.
			double availableHeight = availableSize.Height;
			if (double.IsInfinity(availableHeight))
				availableHeight = 0;

			double availableWidth = availableSize.Width;
			if (double.IsInfinity(availableWidth))
				availableWidth = 0;

			// Create an array of the child properties that we need for sorting and layout
			ChildInfo[] childInfo = new ChildInfo[this.InternalChildren.Count];
			double maxDesiredRowHeight = 0;
			int effectiveColumnCount = 0;
			int effectiveRowCount = 0;
			for (int i = 0; i < childInfo.Length; i++)
			{
				UIElement child = this.InternalChildren[i];
				// Children are measured with the original availableSize, which may be infinite,
				// not with the clamped values.
				child.Measure(availableSize);
				Size desiredSize = child.DesiredSize;

				double desiredHeight = child.DesiredSize.Height;

				if (desiredHeight > maxDesiredRowHeight)
					maxDesiredRowHeight = desiredHeight;
				int columnIndex = Grid.GetColumn(child);
				int rowIndex = Grid.GetRow(child);
				// The row and column counts come from the highest index used, so an index that no
				// child uses still gets an array slot, with a size of zero.
				if (columnIndex >= effectiveColumnCount)
					effectiveColumnCount = columnIndex + 1;
				if (rowIndex >= effectiveRowCount)
					effectiveRowCount = rowIndex + 1;
				childInfo[i] = new ChildInfo { RowIndex = rowIndex, ColumnIndex = columnIndex, OriginalIndex = i, Size = new Size(desiredSize.Width, desiredHeight) };
			}

			// Sorting by column puts each column's cells next to each other. That lets one pass
			// take the widest width of each run and store it when the column index changes.
			Array.Sort(childInfo, (x, y) => x.ColumnIndex.CompareTo(y.ColumnIndex));

			// Compute the minimum space required for each column
			double totalColumnWidth = 0;
			int childIndex = 0;
			int columnNumber = 0;
			bool haveValue = false;
			double maxWidth = 0;
			int satisfiedCount = 0;
			double[] columnWidths = new double[effectiveColumnCount];
			for (int i = 0; i < childInfo.Length; i++)
			{
				int columnIndex = childInfo[i].ColumnIndex;
				if (columnIndex != childIndex)
				{
					if (haveValue)
					{
						columnWidths[childIndex] = maxWidth;
						totalColumnWidth += columnWidths[childIndex];
						// satisfiedCount counts only the columns that hold at least one child.
						// Empty columns keep a width of zero.
						satisfiedCount++;
						haveValue = false;
						maxWidth = 0;
					}
					childIndex = columnIndex;
				}
				haveValue = true;
				maxWidth = Math.Max(childInfo[i].Size.Width, maxWidth);
			}
			// Stores the last column's run, because no later change of index comes to flush it.
			if (haveValue)
			{
				columnWidths[childIndex] = maxWidth;
				totalColumnWidth += columnWidths[childIndex];
				satisfiedCount++;
			}

			// Sort by row, then by column, so that we can compute the row heights
			Array.Sort(childInfo, (x,y) =>
				{
					int rc = x.RowIndex.CompareTo(y.RowIndex);
					if (rc == 0)
						return x.ColumnIndex.CompareTo(y.ColumnIndex);
					return rc;
				});

			// Compute the minimum space required for each row
			double totalRowHeight = 0;
			childIndex = 0;
			int rowNumber = 0;
			haveValue = false;
			double maxHeight = 0;
			double[] rowHeights = new double[effectiveRowCount];
			for (int i = 0; i < childInfo.Length; i++)
			{
				int rowIndex = childInfo[i].RowIndex;
				if (rowIndex != childIndex)
				{
					if (haveValue)
					{
						rowHeights[childIndex] = maxHeight;
						totalRowHeight += rowHeights[childIndex];
						haveValue = false;
						maxHeight = 0;
					}
					childIndex = rowIndex;
				}
				haveValue = true;
				maxHeight = Math.Max(childInfo[i].Size.Height, maxHeight);
			}
			if (haveValue)
			{
				rowHeights[childIndex] = maxHeight;
				totalRowHeight += rowHeights[childIndex];
			}

			// If we have available room that's not consumed, expand the columns to fill it
			if (satisfiedCount > 0)
			{
				// Divides the spare width evenly among the occupied columns. For example, with 300
				// available and columns of 50 and 100, the spare 150 gives 75 to each, so the
				// columns become 125 and 175. A negative spare is clamped to zero, so columns are
				// never shrunk.
				double widthToAdd = Math.Max(0, availableWidth - totalColumnWidth) / satisfiedCount;
				bool[] columnUsed = new bool[columnWidths.Length];
				for (int i = 0; i < childInfo.Length; i++)
					columnUsed[childInfo[i].ColumnIndex] = true;
				for (int i = 0; i < columnWidths.Length; i++)
					if (columnUsed[i])
						columnWidths[i] += widthToAdd;

				Rect[] childRects = new Rect[childInfo.Length];
				{
					double x = 0;
					double y = 0;
					columnNumber = 0;
					rowNumber = 0;

					for (int i = 0; i < childRects.Length; i++)
					{
						int row = childInfo[i].RowIndex;
						int column = childInfo[i].ColumnIndex;

						// On a new row, y moves down past the heights of every row in between,
						// including empty ones. x then starts again from the first column.
						if (row > rowNumber)
						{
							for (int extraRow = rowNumber; extraRow < row; extraRow++)
								y += rowHeights[extraRow];

							rowNumber = row;
							x = 0;
							columnNumber = 0;
						}
						// x moves right past the width of every skipped column. For example, a
						// cell in column 2 that follows one in column 0 starts at the width of
						// column 0 plus the width of column 1.
						if (column > columnNumber)
						{
							for (int extraColumn = columnNumber; extraColumn < column; extraColumn++)
								x += columnWidths[extraColumn];

							columnNumber = column;
						}
						// Each rectangle is stored at the child's index before sorting, so
						// ArrangeOverride can match it to InternalChildren[i].
						childRects[childInfo[i].OriginalIndex] = new Rect(x, y, columnWidths[column], rowHeights[row]);
					}

					mChildRects = childRects;
				}
			}

			// Reports at least the available size, so the panel fills the space it is offered.
			return new Size(Math.Max(totalColumnWidth, availableWidth), Math.Max(totalRowHeight, availableHeight));
		}

		private Rect[] mChildRects;

		private struct ChildInfo
		{
			public int RowIndex;
			public int ColumnIndex;
			public int OriginalIndex;
			public Size Size;
		}
	}
}
