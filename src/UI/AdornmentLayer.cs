/*
 * Clears an adornment's adorned element, content and data context when it leaves the visual tree,
 * then releases the part binding it showed.
 */
using System.Windows;

using Northwoods.GoXam;
using Northwoods.GoXam.Tool;

namespace Ralbevio.LannoRex.Sketch.UI {
	/// <summary>
	/// Node layer that clears an Adornment's element, content and bindings when it is removed.
	/// </summary>
	internal class AdornmentLayer : NodeLayer {
		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved) {
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);
			Adornment removedAd = visualRemoved as Adornment;
			if (removedAd != null) {
				removedAd.AdornedElement = null;
				// The binding is read before Content is cleared, since afterwards it can no longer
				// be reached.
				PartManager.PartBinding b = removedAd.Content as PartManager.PartBinding;
				removedAd.Content = null;
				removedAd.DataContext = null;
				if (b != null) {
					PartBindingHelper.ClearPartBinding(b);
				}
			}
		}
	}
}
