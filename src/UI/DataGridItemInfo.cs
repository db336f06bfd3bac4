/*
 * Represents one row of the grid. From the control's settings, it works out whether the row is
 * selected, is the header, uses the alternate colour or needs a top gridline, and it raises change
 * notifications when those settings change. It is constructed with a DataGridInfo whose Control is
 * already set, and Init must give it its cells before any change is forwarded to it. A click
 * toggles the control's selected row inside one diagram transaction.
 */
using System;
using System.ComponentModel;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class DataGridItemInfo : NotifyPropertyChanged, IClickableUIElement
    {
        public DataGridItemInfo(DataGridInfo info, int index)
        {
            mInfo = info;
            mIndex = index;
            // A row is selected when its index equals the control's SelectedItemIndex. The
            // exception is row 0 while column headers are shown, because that row is the header.
            // For example, with headers shown, SelectedItemIndex 0 selects no row.
            mIsSelected = mInfo.Control.SelectedItemIndex == mIndex && (mIndex > 0 || !mInfo.Control.ShowColumnHeaders);
        }

        internal void Init(DataGridColumnInfo[] columns)
        {
            mColumns = columns;
        }

        public int Index
        {
            get { return mIndex; }
        }

        public DataGridInfo Info
        {
            get { return mInfo; }
        }

        public bool IsColumnHeader
        {
            get { return mInfo.Control.ShowColumnHeaders && mIndex == 0; }
        }

        public bool NeedsTopGridline
        {
            get { return mInfo.Control.ShowHorizontalGridLines && mIndex > 0; }
        }

        public bool IsAlternateColor
        {
            // The header row shifts which indices alternate. With headers shown, indices 2 and 4
            // are alternate; without headers, 1 and 3 are. Either way, this marks the second and
            // fourth data rows.
            get { return mInfo.Control.AlternateRowColors && !IsColumnHeader && (mIndex % 2) == (mInfo.Control.ShowColumnHeaders ? 0 : 1); }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
        }

        public DataGridColumnInfo[] Columns
        {
            get { return mColumns; }
        }

        public void PerformClick()
        {
            if (mInfo.Diagram != null)
            {
                // The change of selection is made inside a transaction that is committed as one
                // step. If the grid has no diagram, a click does nothing.
                using (ModelTransaction transaction = mInfo.Diagram.CreateTransaction(Resources.Diagram_SetSelectedGridRow))
                {
                    // Clicking the row that is already selected sets the index to -1, which clears
                    // the selection.
                    if (mInfo.Control.SelectedItemIndex == mIndex)
                        mInfo.Control.SelectedItemIndex = -1;
                    else
                        mInfo.Control.SelectedItemIndex = mIndex;
                    transaction.Commit();
                }
            }
        }

        internal void ForceSelected()
        {
            // Marks the row as selected without changing the control's SelectedItemIndex and
            // without raising IsSelected.
            mIsSelected = true;
        }

        internal void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            // A null or empty property name means that every property may have changed, so each
            // check below treats it as a match.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "SelectedItemIndex" || e.PropertyName == "ShowColumnHeaders")
            {
                bool oldIsSelected = mIsSelected;
                // Uses the same rule as the constructor. IsSelected is raised only when the value
                // actually flips.
                mIsSelected = mInfo.Control.SelectedItemIndex == mIndex && (mIndex > 0 || !mInfo.Control.ShowColumnHeaders);
                if (oldIsSelected != mIsSelected)
                    this.OnPropertyChanged("IsSelected");
            }

            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "AlternateRowColors")
                this.OnPropertyChanged("IsAlternateColor");
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ShowColumnHeaders")
            {
                this.OnPropertyChanged("IsAlternateColor");
                this.OnPropertyChanged("IsColumnHeader");
            }
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ShowHorizontalGridLines")
                this.OnPropertyChanged("NeedsTopGridline");
            // Every change is passed on to this row's cells, so Init must have set mColumns before
            // then.
            for (int i = 0; i < mColumns.Length; i++)
                mColumns[i].HandlePropertyChanged(e);
        }

        private DataGridInfo mInfo;
        private int mIndex;
        private bool mIsSelected;
        private DataGridColumnInfo[] mColumns;
    }
}
