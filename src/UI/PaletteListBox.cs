/*
 * Hosts the palette entries, keeps the selection on a PaletteItem and never lets MinWidth shrink.
 * It remembers which entry the left button went down on, so other entries ignore mouse-enter while
 * the button is held. It also relays clicks from PaletteItemButton as ItemClick.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class PaletteListBox : ListBox
    {
        static PaletteListBox()
        {
            // These metadata overrides apply only to this type and route selection and MinWidth
            // through the callbacks below.
            SelectedItemProperty.OverrideMetadata(typeof(PaletteListBox), new FrameworkPropertyMetadata(OnSelectedItemChanged, CoerceSelectedItem));
            FrameworkElement.MinWidthProperty.OverrideMetadata(typeof(PaletteListBox), new FrameworkPropertyMetadata(OnMinWidthChanged, CoerceMinWidth));
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PaletteListBox listBox = (PaletteListBox)d;
            PaletteItem item = e.NewValue as PaletteItem;
            if (item != null)
            {
                listBox.mLastSelectedItem = item;
            }
        }

        /// <summary>
        /// Any value that is not a PaletteItem, including null, a header or a separator, is
        /// replaced by the last selected entry. Once an entry has been chosen, the selection can
        /// therefore be neither cleared nor moved onto a header; before that, such values coerce to
        /// null.
        /// </summary>
        private static object CoerceSelectedItem(DependencyObject d, object value)
        {
            PaletteListBox listBox = (PaletteListBox)d;
            if (value is PaletteItem)
            {
                return value;
            }

            return listBox.mLastSelectedItem;
        }

        /// <summary>
        /// mMaxWidth only grows: it keeps the largest finite MinWidth seen, and NaN or infinite
        /// values are ignored.
        /// </summary>
        private static void OnMinWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PaletteListBox listBox = (PaletteListBox)d;
            double newValue = (double)e.NewValue;
            if (!double.IsNaN(newValue) && !double.IsInfinity(newValue))
            {
                listBox.mMaxWidth = Math.Max(newValue, listBox.mMaxWidth);
            }
        }

        /// <summary>
        /// Example: setting MinWidth to 120 and then to 80 coerces the second value to 120, so the
        /// list never narrows.
        /// </summary>
        private static object CoerceMinWidth(DependencyObject d, object value)
        {
            PaletteListBox listBox = (PaletteListBox)d;
            return Math.Max((double)value, listBox.mMaxWidth);
        }

        public PaletteListBox()
        {
        }

        private PaletteItem mLastSelectedItem;
        private PaletteItem mMouseDownSelectedItem;

        public PaletteItem MouseDownSelectedItem
        {
            get { return mMouseDownSelectedItem; }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // Containers for Separator items are forced enabled after the base preparation.
            Separator separatorItem = item as Separator;
            if (separatorItem != null)
            {
                Control theControl = element as Control;
                theControl.IsEnabled = true;
            }
        }

        private bool mIsLeftButtonDown;

        /// <summary>
        /// The flag is set before the base call, so mouse-enter handling during it already sees the
        /// button as down. The pressed entry is found by walking up from Mouse.DirectlyOver to its
        /// ListBoxItem.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            mIsLeftButtonDown = true;
            base.OnPreviewMouseLeftButtonDown(e);

            ListBoxItem container = TreeUtility.FindAncestor<ListBoxItem>(Mouse.DirectlyOver as DependencyObject);
            if (container != null)
            {
                mMouseDownSelectedItem = container.DataContext as PaletteItem;
            }
            else
            {
                mMouseDownSelectedItem = null;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            mIsLeftButtonDown = false;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// The container used for every entry. Mouse-enter is passed to the base class only when no
        /// button is down, or when the pointer enters the entry that was pressed, compared by
        /// reference.
        /// </summary>
        class PaletteListBoxItem : ListBoxItem
        {
            public PaletteListBoxItem(PaletteListBox listBox)
            {
                mListBox = listBox;
            }

            private PaletteListBox mListBox;

            protected override void OnMouseEnter(MouseEventArgs e)
            {
                if (!mListBox.mIsLeftButtonDown || (object)mListBox.mMouseDownSelectedItem == DataContext)
                {
                    base.OnMouseEnter(e);
                }
            }
        }

        /// <summary>
        /// Called by PaletteItemButton; raises ItemClick with this list as the sender.
        /// </summary>
        internal void RaiseItemClick(PaletteItemClickEventArgs e)
        {
            this.OnItemClick(this, e);
        }

        protected virtual void OnItemClick(object sender, PaletteItemClickEventArgs e)
        {
            if (this.ItemClick != null)
            {
                this.ItemClick(this, e);
            }
        }

        public event EventHandler<PaletteItemClickEventArgs> ItemClick;

        /// <summary>
        /// Supplies the custom container, so the mouse-enter filter applies to every entry.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PaletteListBoxItem(this);
        }

        private double mMaxWidth;
    }
}
