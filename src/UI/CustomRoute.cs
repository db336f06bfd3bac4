/*
 * Changes how diagram links compute their points, so that a link can reset to a straight two-point
 * line or attach at fixed side anchors. ComputePoints trims interior points around the base
 * computation and, after a reset, refreshes the reshape handles. GetLinkPoint and
 * GetLinkPointFromPoint turn port ids or LinkingPort anchors into side-centre spots. NeedsReset is
 * set by callers and cleared by the next ComputePoints.
 */
using System;
using System.Windows;
using Northwoods.GoXam;
namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class CustomRoute : Route
    {
        public bool NeedsReset
        {
            get;
            set;
        }
        protected override bool ComputePoints()
        {
            if (NeedsReset)
            {
                // Removing index 1 again and again keeps only the first and last points, so five
                // points shrink to the two endpoints before the base computation runs.
                while (Points.Count > 2)
                {
                    Points.RemoveAt(1);
                }
            }
            base.ComputePoints();
            // A straight link with normal routing is cut back to its two endpoints even if the
            // base computation added corners.
            if (Curve == LinkCurve.None && Routing == LinkRouting.Normal)
            {
                while (Points.Count > 2)
                {
                    Points.RemoveAt(1);
                }
            }
            if (NeedsReset)
            {
                NeedsReset = false;
                Link link = Link;
                if (link != null)
                {
                    // The old reshape adornment is dropped before the tool rebuilds the adornments
                    // from the new point list.
                    link.SetAdornment("ReshapeLink", null);
                    link.Diagram.LinkReshapingTool.UpdateAdornments(link);
                }
            }
            return true;
        }
        public override Point GetLinkPoint(Node node, FrameworkElement port, Spot spot, bool from, bool ortho, Node othernode, FrameworkElement otherport)
        {
            if (Curve == LinkCurve.JumpOver && spot.IsNone)
            { // scale points to actual node size
                Link link = Link;
                if (link != null)
                {
                    // The from flag chooses which end's port id is read. Ids other than T, R, B
                    // and L leave the spot as None for the base method.
                    string fromPort = from ? link.FromPortId : link.ToPortId;
                    if (fromPort == "T")
                        spot = Spot.TopCenter;
                    else if (fromPort == "R")
                        spot = Spot.MiddleRight;
                    else if (fromPort == "B")
                        spot = Spot.BottomCenter;
                    else if (fromPort == "L")
                        spot = Spot.MiddleLeft;
                }
            }
            return base.GetLinkPoint(node, port, spot, from, ortho, othernode, otherport);
        }
        protected override Point GetLinkPointFromPoint(Node node, FrameworkElement port, Point focus, Point p, bool from)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            // For a LinkingPort the anchor alone decides the point, so focus and p are ignored. An
            // anchor outside the four sides keeps Spot.None.
            LinkingPort actualPort = port as LinkingPort;
            if (actualPort != null)
            { // determine spot from fixed anchors
                Spot spotPoint = Spot.None;
                if (actualPort.AnchorPosition == AnchorPosition.Top)
                    spotPoint = Spot.TopCenter;
                else if (actualPort.AnchorPosition == AnchorPosition.Right)
                    spotPoint = Spot.MiddleRight;
                else if (actualPort.AnchorPosition == AnchorPosition.Bottom)
                    spotPoint = Spot.BottomCenter;
                else if (actualPort.AnchorPosition == AnchorPosition.Left)
                    spotPoint = Spot.MiddleLeft;
                return node.GetElementPoint(port, spotPoint);
            }
            return base.GetLinkPointFromPoint(node, port, focus, p, from);
        }
    }
    internal class ArrowheadExampleRoute : CustomRoute
    {
        public ArrowheadExampleRoute()
        {
            Points.Clear();
            Points.Add(new Point(0, 0));
            Points.Add(new Point(160, 0));
        }
        protected override bool ComputePoints()
        {
            // Returning true without touching Points keeps the constructor's 160-unit line and
            // skips the reset logic in CustomRoute.
            return true;
        }
    }
}
