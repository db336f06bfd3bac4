/*
 * Holds one palette entry: the model object to place, its display name and the size to show it at.
 * The short constructor passes the window's default size, and the long one swaps in those same
 * defaults for any null size, so neither size is null once built. Nothing changes after
 * construction.
 */
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
    public class PaletteItem
    {
        public PaletteItem(ModelObject item, string name)
            :this (item, name, DiagramWindow.PaletteItemWidth, DiagramWindow.PaletteItemHeight)
        {
        }

        public PaletteItem(ModelObject item, string name, double? displayWidth, double? displayHeight)
        {
            mItem = item;
            mName = name;
            mDisplayWidth = displayWidth ?? DiagramWindow.PaletteItemWidth;
            mDisplayHeight = displayHeight ?? DiagramWindow.PaletteItemHeight;
        }

        private ModelObject mItem;
        public ModelObject Item
        {
            get { return mItem; }
        }

        private string mName;
        public string Name
        {
            get { return mName; }
        }

        private double? mDisplayWidth;
        public double? DisplayWidth
        {
            get { return mDisplayWidth; }
        }

        private double? mDisplayHeight;
        public double? DisplayHeight
        {
            get { return mDisplayHeight; }
        }
    }
}
