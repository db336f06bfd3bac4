/*
 * Raises the enclosing palette list's ItemClick when an entry's button is pressed, after the
 * normal Click handling has run. The entry comes from the button's DataContext, which the item
 * template sets.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class PaletteItemButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();

            // Nothing is raised when the button is not inside a PaletteListBox or its data is not
            // a PaletteItem.
            PaletteListBox listBox = TreeUtility.FindAncestor<PaletteListBox>(this);
            if (listBox != null)
            {
                PaletteItem item = this.DataContext as PaletteItem;
                if (item != null)
                {
                    listBox.RaiseItemClick(new PaletteItemClickEventArgs(item));
                }
            }
        }
    }
}
