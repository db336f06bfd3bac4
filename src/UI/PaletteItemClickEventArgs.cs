/*
 * Carries the clicked PaletteItem from PaletteItemButton, through PaletteListBox.ItemClick, to its
 * handlers; the item is fixed at construction.
 */
using System;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class PaletteItemClickEventArgs : EventArgs
    {
        public PaletteItemClickEventArgs(PaletteItem item)
        {
            mItem = item;
        }

        private PaletteItem mItem;
        public PaletteItem Item
        {
            get { return mItem; }
        }
    }
}
