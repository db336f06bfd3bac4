/*
 * Supplies a grid pattern and event data used by the diagram editor. AutoRefreshGridPattern
 * watches cell-size changes and, when it sits inside a DiagramControl that has a panel, makes the
 * panel redraw by briefly changing its scale. BeginDragEventArgs, CanDropEventArgs and
 * CloningEventArgs carry data only. The raiser fills in the constructor values, and handlers write
 * back the few settable members: effects, indicator type or Handled.
 */
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using System;
using System.Windows;
namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class AutoRefreshGridPattern : GridPattern
    {
        static AutoRefreshGridPattern()
        {
            // The metadata is overridden only for this type, so the callback runs for CellSize
            // changes on an AutoRefreshGridPattern and leaves other GridPattern instances alone.
            CellSizeProperty.OverrideMetadata(typeof(AutoRefreshGridPattern), new FrameworkPropertyMetadata(OnCellSizeChanged));
        }
        static void OnCellSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When the pattern is not yet inside a DiagramControl, this returns null and the
            // change is ignored.
            DiagramControl control = TreeUtility.FindAncestor<DiagramControl>(d);
            if (control != null && control.Panel != null)
            { // invalidate mosaic size & pattern
                // The scale is raised by a whole unit and then restored, so 1.0 becomes 2.0 and
                // then 1.0 again, and the panel ends at its old zoom.
                double scale = control.Panel.Scale;
                // small changes don't account for rounding errors
                control.Panel.Scale = scale + 1;
                control.Panel.Scale = scale;
            }
        }
    }
    internal class BeginDragEventArgs : EventArgs
    {
        /// <summary>
        /// Stays DragDropEffects.None until a handler sets it.
        /// </summary>
        DragDropEffects mAllowedEffects;
        IDataObject mDataObject;
        public BeginDragEventArgs(IDataObject dataObject)
        {
            // The data object is required, so handlers can read Data without a null check.
            if (dataObject == null)
                throw new ArgumentNullException("dataObject");
            mDataObject = dataObject;
        }
        public DragDropEffects AllowedEffects
        {
            get
            {
                return mAllowedEffects;
            }
            set
            {
                mAllowedEffects = value;
            }
        }
        public IDataObject Data
        {
            get
            {
                return mDataObject;
            }
        }
    }
    internal class CanDropEventArgs : EventArgs
    {
        IDataObject mDataObject;
        object mInsertionParent;
        int mOverInsertionIndex;
        int mBetweenInsertionIndex;
        DragDropEffects mAllowedEffects;
        DragDropEffects mSupportedEffects;
        DropIndicatorType mIndicatorType;
        public CanDropEventArgs(IDataObject dataObject, DragDropEffects allowedEffects,
            object insertionParent, int overInsertionIndex, int betweenInsertionIndex, DropIndicatorType indicatorType)
        {
            if (dataObject == null)
                throw new ArgumentNullException("dataObject");
            mAllowedEffects = allowedEffects;
            mDataObject = dataObject;
            mInsertionParent = insertionParent;
            mOverInsertionIndex = overInsertionIndex;
            mBetweenInsertionIndex = betweenInsertionIndex;
            // Supported effects always start at None here and change only through the setter,
            // while AllowedEffects is fixed by the constructor.
            mSupportedEffects = DragDropEffects.None;
            mIndicatorType = indicatorType;
        }
        public DragDropEffects SupportedEffects
        {
            get
            {
                return mSupportedEffects;
            }
            set
            {
                mSupportedEffects = value;
            }
        }
        public DropIndicatorType IndicatorType
        {
            get
            {
                return mIndicatorType;
            }
            set
            {
                mIndicatorType = value;
            }
        }
        public IDataObject Data
        {
            get
            {
                return mDataObject;
            }
        }
        public object InsertionParent
        {
            get
            {
                return mInsertionParent;
            }
        }
        public int OverInsertionIndex
        {
            get
            {
                return mOverInsertionIndex;
            }
        }
        public int BetweenInsertionIndex
        {
            get
            {
                return mBetweenInsertionIndex;
            }
        }
        public DragDropEffects AllowedEffects
        {
            get
            {
                return mAllowedEffects;
            }
        }
    }
    internal class CloningEventArgs<T> : EventArgs
    {
        T mOriginal;
        T mClone;
        /// <summary>
        /// Starts false and changes only through the setter.
        /// </summary>
        bool mHandled;
        public CloningEventArgs(T original, T clone)
        {
            mOriginal = original;
            mClone = clone;
        }
        public T Original
        {
            get
            {
                return mOriginal;
            }
        }
        public T Clone
        {
            get
            {
                return mClone;
            }
        }
        public bool Handled
        {
            get
            {
                return mHandled;
            }
            set
            {
                mHandled = value;
            }
        }
    }
}
