/*
 * Holds the shared state of one grid: the mockup control, its diagram, the row objects, and a
 * row-major table with every cell of every row. Init builds that table and subscribes through weak
 * events to six display properties of the control. Each change is forwarded to every row, and each
 * row passes it on to its cells. The rows must already have their columns set when Init runs,
 * because Init reads them. Dispose removes the same six subscriptions.
 */
using System;
using System.ComponentModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;
using Ralbevio.LannoRex.Sketch.Properties;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class DataGridInfo : IWeakEventListener, IDisposable
    {
        public DataGridInfo(DiagramDataGrid control, DiagramControl diagram)
        {
            mControl = control;
            mDiagram = diagram;
        }

        public void Dispose()
        {
            // The null check makes a second Dispose, or a Dispose before any control was given, do
            // nothing.
            if (mControl != null)
            {
                PropertyChangedEventManager.RemoveListener(mControl, this, "SelectedItemIndex");
                PropertyChangedEventManager.RemoveListener(mControl, this, "AlternateRowColors");
                PropertyChangedEventManager.RemoveListener(mControl, this, "ShowColumnHeaders");
                PropertyChangedEventManager.RemoveListener(mControl, this, "ShowRowHeaders");
                PropertyChangedEventManager.RemoveListener(mControl, this, "ShowHorizontalGridLines");
                PropertyChangedEventManager.RemoveListener(mControl, this, "ShowVerticalGridLines");
            }
            mControl = null;
            mDiagram = null;
        }

        /// <summary>
        /// Preconditions: every row already has its Columns array, and columnCount is the number of
        /// columns the whole grid should have.
        /// </summary>
        internal void Init(DataGridItemInfo[] items, int columnCount)
        {
            mItems = items;
            mColumnCount = columnCount;
            // Cell (row i, column j) is stored at i * columnCount + j. For example, with 3
            // columns, row 2 column 1 is at index 7.
            mAllColumns = new DataGridColumnInfo[items.Length * mColumnCount];
            for (int i = 0; i < mItems.Length; i++)
            {
                for (int j = 0; j < mColumnCount; j++)
                {
                    // A row with fewer cells than columnCount is padded with empty text cells, so
                    // every row fills a full line of the table.
                    if (j < mItems[i].Columns.Length)
                        mAllColumns[i * mColumnCount + j] = mItems[i].Columns[j];
                    else
                        mAllColumns[i * mColumnCount + j] = new DataGridTextColumn(mItems[i], j, string.Empty, null, false);
                }
            }
            // Listens through PropertyChangedEventManager, so the control does not hold a strong
            // reference to this object. These names must match the ones that Dispose removes.
            PropertyChangedEventManager.AddListener(mControl, this, "SelectedItemIndex");
            PropertyChangedEventManager.AddListener(mControl, this, "AlternateRowColors");
            PropertyChangedEventManager.AddListener(mControl, this, "ShowColumnHeaders");
            PropertyChangedEventManager.AddListener(mControl, this, "ShowRowHeaders");
            PropertyChangedEventManager.AddListener(mControl, this, "ShowHorizontalGridLines");
            PropertyChangedEventManager.AddListener(mControl, this, "ShowVerticalGridLines");
        }

        public DiagramDataGrid Control
        {
            get { return mControl; }
        }

        public DiagramControl Diagram
        {
            get { return mDiagram; }
        }

        public DataGridItemInfo[] Rows
        {
            get { return mItems; }
        }

        public DataGridColumnInfo[] AllColumns
        {
            get { return mAllColumns; }
        }

        public int ColumnCount
        {
            get { return mColumnCount; }
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                PropertyChangedEventArgs eventArgs = (PropertyChangedEventArgs)e;
                // Every row gets every change, and each row picks out the property names it cares
                // about.
                for (int i = 0; i < mItems.Length; i++)
                    mItems[i].HandlePropertyChanged(eventArgs);
                return true;
            }
            return false;
        }

        private DiagramDataGrid mControl;
        private DiagramControl mDiagram;
        private DataGridItemInfo[] mItems;
        private DataGridColumnInfo[] mAllColumns;
        private int mColumnCount;
    }
}
