/*
 * Each time a context menu is requested on this panel, a fresh ribbon-styled menu is built and
 * assigned to the panel. It has three groups separated by separators: add-to or remove-from
 * quick-access toolbar, toolbar location, and ribbon minimization. Every button sends its command
 * to this panel, with the panel as the parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Products.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon.UI;
using ContextMenu = ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu;
using Menu = ActiproSoftware.Windows.Controls.Ribbon.Controls.Menu;
using Button = ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
using Separator = ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class QatEnabledStackPanel : StackPanel
    {
        public QatEnabledStackPanel()
		{
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu();
            Menu itemsControl = new Menu();
            // Only one of add and remove is ever offered. A clone gets remove and the original
            // gets add.
            if (CloneService.IsAClone((DependencyObject)this))
            {
                Button menuItem = new Button((ICommand)RibbonCommands.RemoveFromQuickAccessToolBar);
                // Setting both parameter and target sends the command to this panel instead of
                // whatever element holds keyboard focus.
                menuItem.CommandParameter = (object)this;
                menuItem.CommandTarget = (IInputElement)this;
                menuItem.Label = SR.GetString(SRName.RibbonRemoveFromQuickAccessToolBarLabel);
                itemsControl.Items.Add((object)menuItem);
            }
            else
            {
                Button menuItem1 = new Button((ICommand)RibbonCommands.AddToQuickAccessToolBar);
                menuItem1.CommandParameter = (object)this;
                menuItem1.CommandTarget = (IInputElement)this;
                menuItem1.Label = SR.GetString(SRName.RibbonAddToQuickAccessToolBarLabel);
                itemsControl.Items.Add((object)menuItem1);
            }
            itemsControl.Items.Add((object)new Separator());
            Button button1 = new Button((ICommand)RibbonCommands.ToggleQuickAccessToolBarLocation);
            button1.CommandParameter = (object)this;
            button1.CommandTarget = (IInputElement)this;
            // This returns null when the panel has no Ribbon ancestor. In that case the label
            // falls through to "show below".
            Ribbon ribbon = TreeUtility.FindAncestor<Ribbon>((DependencyObject)this);
            // The label names where the toolbar will move. If it is at Bottom, the button reads
            // "show above".
            if ((object)ribbon != null && ribbon.QuickAccessToolBarLocation == QuickAccessToolBarLocation.Bottom)
            {
                button1.Label = SR.GetString(SRName.RibbonShowAboveRibbonLabel);
            }
            else
            {
                button1.Label = SR.GetString(SRName.RibbonShowBelowRibbonLabel);
            }
            itemsControl.Items.Add((object)button1);
            itemsControl.Items.Add((object)new Separator());
            Button menuItem2 = new Button((ICommand)RibbonCommands.ToggleMinimization);
            menuItem2.CommandParameter = (object)this;
            menuItem2.CommandTarget = (IInputElement)this;
            menuItem2.Label = SR.GetString(SRName.RibbonMinimizeRibbonLabel);
            itemsControl.Items.Add((object)menuItem2);
            // The items are wrapped in a Menu inside the ContextMenu, not added directly.
            contextMenu.Items.Add((object)itemsControl);
            contextMenu.PlacementTarget = (UIElement)this;
            // The menu is rebuilt on every opening, so the labels always match the current clone
            // state and toolbar location.
            this.ContextMenu = contextMenu;
        }
    }
}
