/*
 * Adapts a GoXam diagram panel for the sketch canvas. ComputeDiagramBounds widens the scrollable
 * area to cover both the diagram and the viewport. InitializeLayers builds the layer stack once.
 * OnScaleChanged passes each zoom change on to ScaleChanged subscribers through the Callback
 * field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class CustomPanel : DiagramPanel
    {
        // Calculates the same as base but also extends the bounds to cover the viewport,
        // so that the diagram can still be scrolled close to the top and the left.
        protected override Rect ComputeDiagramBounds()
        {
            Rect result = base.ComputeDiagramBounds();
            Rect viewportBounds = base.ViewportBounds;

            // The left and top edges move out to the viewport's edges, and the size grows by the
            // same amount so the far edges stay put. For example, content at (100,50) of size
            // 400x300 in a viewport at (0,0) of size 800x600 becomes (0,0) with size 500x350.
            double diffX = result.X - viewportBounds.X;
            double diffY = result.Y - viewportBounds.Y;

            if (diffX > 0)
            {
                result.X -= diffX;
                result.Width += diffX;
            }

            if (diffY > 0)
            {
                result.Y -= diffY;
                result.Height += diffY;
            }

            // The right and bottom edges then grow out to the viewport's. In the example this adds
            // 300 and 250, giving (0,0) with size 800x600, which is the union of both rectangles.
            // Content larger than the viewport is never shrunk.
            diffX = viewportBounds.Right - result.Right;
            diffY = viewportBounds.Bottom - result.Bottom;

            if (diffX > 0)
            {
                result.Width += diffX;
            }

            if (diffY > 0)
            {
                result.Height += diffY;
            }

            return result;
        }

        protected override void InitializeLayers()
        {
            // If any Layer child already exists, the method returns early, so the existing set is
            // kept and no layer is added twice.
            foreach (object item in this.Children)
            {
                if (item is Layer)
                    return;
            }

            // Layers are added back to front as node and link pairs that share an Id. The order is
            // Background, the default layer with an empty Id, Foreground, and then the temporary
            // Tool, Adornment and Snapline layers.
            OrderedNodeLayer layer;

            // add some layers
            layer = new OrderedNodeLayer(); layer.Id = "Background"; this.Children.Add(layer);
            OrderedLinkLayer link = new OrderedLinkLayer(); link.Id = "Background"; this.Children.Add(link);
            layer = new OrderedNodeLayer(); layer.Id = string.Empty; this.Children.Add(layer);
            link = new OrderedLinkLayer(); link.Id = string.Empty; this.Children.Add(link);
            layer = new OrderedNodeLayer(); layer.Id = "Foreground"; this.Children.Add(layer);
            link = new OrderedLinkLayer(); link.Id = "Foreground"; this.Children.Add(link);
            layer = new OrderedNodeLayer(); layer.Id = "Tool"; layer.IsTemporary = true; this.Children.Add(layer);
            link = new OrderedLinkLayer(); link.Id = "Tool"; link.IsTemporary = true; this.Children.Add(link);
            AdornmentLayer adorn = new AdornmentLayer(); adorn.Id = "Adornment"; adorn.IsTemporary = true; this.Children.Add(adorn);
            layer = new OrderedNodeLayer(); layer.Id = "Snapline"; layer.IsTemporary = true; this.Children.Add(layer);
        }

        private EventHandler Callback;
        public event EventHandler ScaleChanged
        {
            add
            {
                Callback = (EventHandler)Delegate.Combine(Callback, value);
            }
            remove
            {
                Callback = (EventHandler)Delegate.Remove(Callback, value);
            }
        }
        
        protected override void OnScaleChanged(double oldscale, double newscale)
        {
            base.OnScaleChanged(oldscale, newscale);
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            var handler = Callback;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
