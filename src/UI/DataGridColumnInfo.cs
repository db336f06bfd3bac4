/*
 * Provides per-cell view models for a row of the mock data grid. The abstract base holds the row
 * and the column index, works out from the control's settings whether a left gridline is drawn,
 * and supplies empty content that subclasses override. The checkbox column shows a checkbox whose
 * state is fixed when the cell is constructed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal abstract class DataGridColumnInfo : NotifyPropertyChanged
    {
        protected DataGridColumnInfo(DataGridItemInfo row, int index)
        {
            mRow = row;
            mIndex = index;
        }

        public DataGridItemInfo Row { get { return mRow; } }
        /// <summary>
        /// This is true when vertical gridlines are on and either row headers are shown or the cell
        /// is not the first. Showing headers puts a line even before the first cell, while index 0
        /// without headers gets no left line.
        /// </summary>
        public bool NeedsLeftGridline
        {
            get
            {
                if (mRow.Info.Control.ShowVerticalGridLines)
                {
                    if (mRow.Info.Control.ShowRowHeaders)
                        return true;
                    else
                        return mIndex > 0;
                }
                else
                    return false;
            }
        }
        public int Index { get { return mIndex; } }

        public virtual string Text { get { return string.Empty; } }
        public virtual ImageSource Image { get { return null; } }
        public virtual bool ShowDropdownArrow { get { return false; } }
        public virtual bool IsCheckBoxVisible { get { return false; } }
        public virtual bool IsCheckBoxChecked { get { return false; } }

        /// <summary>
        /// Calls OnPropertyChanged for NeedsLeftGridline when either setting it reads changes. A
        /// null or empty property name is treated as every property having changed.
        /// </summary>
        internal void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ShowVerticalGridLines")
                OnPropertyChanged("NeedsLeftGridline");
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ShowRowHeaders")
                OnPropertyChanged("NeedsLeftGridline");
        }

        #region Fields

        private DataGridItemInfo mRow;
        private int mIndex;

        #endregion
    }

    internal class DataGridCheckBoxColumn : DataGridColumnInfo
    {
        public DataGridCheckBoxColumn(DataGridItemInfo row, int index, bool isChecked) : base(row, index) { mIsChecked = isChecked; }

        public override bool IsCheckBoxVisible { get { return true; } }
        public override bool IsCheckBoxChecked { get { return mIsChecked; } }

        #region Fields

        private bool mIsChecked;

        #endregion
    }
}
