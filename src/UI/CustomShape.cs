/*
 * Builds the outline geometry of sketch nodes for each ObjectModel.Shape value: notes,
 * stick-figure actors, preparation hexagons, centered squares and circles, single and stacked
 * documents, and tabbed groups. DefiningGeometry calls computeShape only when the node panel has
 * no built-in NodeFigure. It passes ShapeWidth and ShapeHeight when they are set, and the
 * element's Width and Height otherwise. Each create method writes its figures into one
 * StreamGeometryContext, which computeShape opens, closes and freezes. Changing Shape or
 * ShapeContentAlignment invalidates this element and all its ancestors. The actor margin and arm
 * helpers are internal, so code outside the drawing methods gets the same numbers that createActor
 * uses.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class CustomShape : NodeShape
    {
        /// <summary>
        /// These are fractions of the shape's size used by the drawing methods. For example,
        /// NoteCornerPercent 0.18 on a 100x100 note starts the cut corner at 82.
        /// </summary>
        internal const double NoteCornerPercent = 0.18;
        internal const double PreparationAnglePercent = 0.15;
        internal const double DocumentMainHeightPercent = 0.9;
        internal const double DocumentCurveOffsetPercent = 0.35;
        internal const double MultiDocumentOffsetPercent = 0.05;
        /// <summary>
        /// This is the share of the height the actor takes when content sits above or below it; the
        /// remaining 30% is left for the content.
        /// </summary>
        private const double ActorHeightPercent = 0.7;

        /// <summary>
        /// The default value, Rectangle, has no case in computeShape, so without a NodeFigure it
        /// yields an empty geometry.
        /// </summary>
        public static DependencyProperty ShapeProperty =
            DependencyProperty.Register("Shape", typeof(Ralbevio.LannoRex.Sketch.ObjectModel.Shape), typeof(CustomShape),
            new FrameworkPropertyMetadata(Ralbevio.LannoRex.Sketch.ObjectModel.Shape.Rectangle, OnShapeChanged));

        public static DependencyProperty ShapeContentAlignmentProperty =
            DependencyProperty.Register("ShapeContentAlignment", typeof(System.Drawing.ContentAlignment), typeof(CustomShape),
            new FrameworkPropertyMetadata(System.Drawing.ContentAlignment.MiddleCenter, OnShapeContentAlignmentChanged));

        /// <summary>
        /// These are optional explicit sizes for the geometry; when null, DefiningGeometry uses
        /// Width and Height. They only set AffectsRender, whereas Shape and alignment changes also
        /// re-measure every ancestor.
        /// </summary>
        public static DependencyProperty ShapeWidthProperty =
            DependencyProperty.Register("ShapeWidth", typeof(double?), typeof(CustomShape),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static DependencyProperty ShapeHeightProperty =
            DependencyProperty.Register("ShapeHeight", typeof(double?), typeof(CustomShape),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// This is the fixed size of the tab that createGroup draws at the top left of a group
        /// shape.
        /// </summary>
        public static double GroupTabWidth { get { return 30; } }
        public static double GroupTabHeight { get { return 12; } }

        public double? ShapeWidth
        {
            get { return (double?)GetValue(ShapeWidthProperty); }
            set { SetValue(ShapeWidthProperty, value); }
        }

        public double? ShapeHeight
        {
            get { return (double?)GetValue(ShapeHeightProperty); }
            set { SetValue(ShapeHeightProperty, value); }
        }

        public Ralbevio.LannoRex.Sketch.ObjectModel.Shape Shape
        {
            get { return (Ralbevio.LannoRex.Sketch.ObjectModel.Shape)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }

        public System.Drawing.ContentAlignment ShapeContentAlignment
        {
            get { return (System.Drawing.ContentAlignment)GetValue(ShapeContentAlignmentProperty); }
            set { SetValue(ShapeContentAlignmentProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // A NodeFigure set on the panel takes precedence; the custom Shape is drawn only
                // when it is None.
                NodeFigure figure = NodePanel.GetFigure(this);
                if (figure == NodeFigure.None)
                {
                    return computeShape(this.Shape, ShapeWidth.GetValueOrDefault(Width), ShapeHeight.GetValueOrDefault(Height), ShapeContentAlignment);
                }
                else
                {
                    return base.DefiningGeometry;
                }
            }
        }

        private static void OnShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            invalidate(d);
        }

        private static void OnShapeContentAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            invalidate(d);
        }

        /// <summary>
        /// Walks from this element up through each visual parent and invalidates measure and render
        /// on every FrameworkElement. Panels that sized themselves to the old outline therefore lay
        /// out again. The walk stops at the first parent that is not a Visual.
        /// </summary>
        private static void invalidate(DependencyObject d)
        {
            for (Visual v = d as Visual; v != null; v = VisualTreeHelper.GetParent(v) as Visual)
            {
                FrameworkElement el = v as FrameworkElement;
                if (el != null)
                {
                    el.InvalidateMeasure();
                    el.InvalidateVisual();
                }
            }
        }

        private static Geometry computeShape(Ralbevio.LannoRex.Sketch.ObjectModel.Shape shape, double width, double height, System.Drawing.ContentAlignment shapeContentAlignment)
        {
            // An unset Width or Height is NaN, and a size can be Infinity during measure. Both
            // fall back to 100 so the figure coordinates stay finite.
            if (double.IsInfinity(width) || double.IsNaN(width))
                width = 100;
            if (double.IsInfinity(height) || double.IsNaN(height))
                height = 100;

            // Every create method writes into this one context. The using block closes the context
            // before Freeze, which makes the geometry read-only and usable across threads. A shape
            // with no case leaves the geometry empty.
            StreamGeometry geo = new StreamGeometry();

            using (StreamGeometryContext context = geo.Open())
            {
                switch (shape)
                {
                    case ObjectModel.Shape.Note: createNote(context, width, height); break;
                    case ObjectModel.Shape.Actor: createActor(context, width, height, shapeContentAlignment); break;
                    case ObjectModel.Shape.Preparation: createPreparation(context, width, height); break;
                    case ObjectModel.Shape.Square: createSquare(context, width, height); break;
                    case ObjectModel.Shape.Circle: createCircle(context, width, height); break;
                    case ObjectModel.Shape.Document: createDocument(context, width, height); break;
                    case ObjectModel.Shape.MultiDocument: createMultiDocument(context, width, height); break;
                    case ObjectModel.Shape.Group: createGroup(context, width, height); break;
                    default: break;
                }
            }

            geo.Freeze();
            return geo;
        }

        /// <summary>
        /// Draws the group as two figures: a filled, closed tab at the top left and an open,
        /// unfilled outline for the body. With the 30x12 tab and a tabCut of 4, the tab runs up
        /// from (0,12) and rounds into (4,0). It then goes across to (26,0), rounds down to (30,4),
        /// drops to (30,8) and flares outward with a counter-clockwise arc to (34,12).
        /// </summary>
        private static void createGroup(StreamGeometryContext context, double width, double height)
        {
            double tabHeight = GroupTabHeight;
            double tabWidth = GroupTabWidth;
            double tabCut = 4;

            context.BeginFigure(new Point(0, tabHeight), isFilled: true, isClosed: true);
            context.LineTo(new Point(0, tabCut), isStroked: true, isSmoothJoin: true);
            context.ArcTo(new Point(tabCut, 0), new Size(tabCut, tabCut), 
                rotationAngle: 0, 
                isLargeArc: false, 
                sweepDirection: SweepDirection.Clockwise, 
                isStroked: true, 
                isSmoothJoin: true);
            context.LineTo(new Point(tabWidth - tabCut, 0), isStroked: true, isSmoothJoin: true);
            context.ArcTo(new Point(tabWidth, tabCut), new Size(tabCut, tabCut), 
                rotationAngle: 0, 
                isLargeArc: false, 
                sweepDirection: SweepDirection.Clockwise, 
                isStroked: true, 
                isSmoothJoin: true);
            context.LineTo(new Point(tabWidth, tabHeight - tabCut), isStroked: true, isSmoothJoin: true);
            context.ArcTo(new Point(tabWidth + tabCut, tabHeight), new Size(tabCut, tabCut), 
                rotationAngle: 0, 
                isLargeArc: false, 
                sweepDirection: SweepDirection.Counterclockwise, 
                isStroked: true, 
                isSmoothJoin: true);
            // The path returns to the start unstroked, so the tab has no line along its base and
            // opens into the body below.
            context.LineTo(new Point(0, tabHeight), isStroked: false, isSmoothJoin: true);

            // The body starts where the tab's flare ends, so its top edge continues from the tab.
            // It then runs down the right side, along the bottom and up the left side to the tab's
            // base, and it is left unfilled.
            context.BeginFigure(new Point(tabWidth + tabCut, tabHeight), isFilled: false, isClosed: false);
            context.LineTo(new Point(width, tabHeight), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(width, height), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(0, height), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(0, tabHeight), isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Draws three stacked pages, each shifted 5% of the width to the left and 5% of the height
        /// down from the page behind it. For 200x100, difX is 10, difY is 5, w is 180 and h is 90.
        /// The back page spans x 20 to 200 from y 0, the middle page x 10 to 190 from y 5, and the
        /// front page x 0 to 180 from y 10.
        /// </summary>
        private static void createMultiDocument(StreamGeometryContext context, double width, double height)
        {
            double difX = MultiDocumentOffsetPercent * width;
            double difY = MultiDocumentOffsetPercent * height;
            double w = width - (difX * 2);
            double h = height - (difY * 2);

            double t = 0;
            double l = difX * 2;
            double r = width;
            double mainBottom = (h * DocumentMainHeightPercent);
            // right1, right2 and bottom1 to bottom3 shape a short curve at the lower right corner
            // of each back page. In the example the curve runs from (200,81) to (190, 81 - 2.99 =
            // 78.01), which is on the next page's right edge.
            double right1 = r - (difX * 0.3);
            double right2 = r - (difX * 0.6);
            double bottom1 = mainBottom - (DocumentCurveOffsetPercent * h * MultiDocumentOffsetPercent * 0.55);
            double bottom2 = mainBottom - (DocumentCurveOffsetPercent * h * MultiDocumentOffsetPercent * 1.4);
            double bottom3 = mainBottom - (DocumentCurveOffsetPercent * h * MultiDocumentOffsetPercent * 1.9);
            // this is the new bottom and right of the current rectangle:
            double bottom = t + difY;
            double right = r - difX;

            // This unfilled, unstroked diagonal from the origin to the far corner makes the
            // geometry's bounds cover the whole width-by-height box, even where the visible
            // figures are smaller or offset. The document, circle, square and actor shapes repeat
            // it.
            context.BeginFigure(new Point(0, 0), isFilled: false, isClosed: false);
            context.LineTo(new Point(width, height), isStroked: false, isSmoothJoin: false);

            context.BeginFigure(new Point(l, bottom), isFilled: true, isClosed: true);
            context.LineTo(new Point(l, t), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(r, t), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(r, mainBottom), isStroked: true, isSmoothJoin: true);
            context.BezierTo(new Point(right1, bottom1), // control point 1
                             new Point(right2, bottom2), // control point 2
                             new Point(right, bottom3), // end point
                             isStroked: true, isSmoothJoin: true);
            // These closing edges are not stroked because they lie along the next page's top and
            // right edges. As a result, each back page fills only the L-shaped strip left showing.
            context.LineTo(new Point(right, bottom), isStroked: false, isSmoothJoin: false);
            context.LineTo(new Point(l, bottom), isStroked: false, isSmoothJoin: false);

            // Shifts every coordinate one step left and down to draw the middle page the same way.
            t += difY;
            l -= difX;
            mainBottom += difY;
            r -= difX;
            right1 -= difX;
            right2 -= difX;
            bottom1 += difY;
            bottom2 += difY;
            bottom3 += difY;
            bottom += difY;
            right -= difX;

            context.BeginFigure(new Point(l, bottom), isFilled: true, isClosed: true);
            context.LineTo(new Point(l, t), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(r, t), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(r, mainBottom), isStroked: true, isSmoothJoin: true);
            context.BezierTo(new Point(right1, bottom1), new Point(right2, bottom2), new Point(right, bottom3), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(right, bottom), isStroked: false, isSmoothJoin: false);
            context.LineTo(new Point(l, bottom), isStroked: false, isSmoothJoin: false);

            // For the front page, l reaches 0 after two steps. Its bottom gets the same wave as
            // createDocument, centered at right1 = l + w/2, with control points 0.35 h above and
            // below mainBottom. In the example these are (90,59.5) and (90,122.5) around y 91.
            t += difY;
            l -= difX;
            mainBottom += difY;
            r -= difX;

            right1 = l + (w * 0.5);
            bottom1 = mainBottom + (DocumentCurveOffsetPercent * h);
            bottom2 = mainBottom - (DocumentCurveOffsetPercent * h);

            context.BeginFigure(new Point(l, mainBottom), isFilled: true, isClosed: true);
            context.LineTo(new Point(l, t), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(r, t), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(r, mainBottom), isStroked: true, isSmoothJoin: true);
            context.BezierTo(new Point(right1, bottom2), new Point(right1, bottom1), new Point(0, mainBottom), isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Draws a page whose straight sides stop at 90% of the height, with an S-curve bottom from
        /// the right corner back to the left. With height 100, the sides end at 90 and both control
        /// points sit at the middle x, at 55 and 125. The curve rises to about 80 on the right half
        /// and sinks to about 100 on the left.
        /// </summary>
        private static void createDocument(StreamGeometryContext context, double width, double height)
        {
            // main rect
            double bottom = height * DocumentMainHeightPercent;
            double mid = width * 0.5;
            double midBottom = bottom + (DocumentCurveOffsetPercent * height);
            double midTop = bottom - (DocumentCurveOffsetPercent * height);

            context.BeginFigure(new Point(0, 0), isFilled: false, isClosed: false);
            context.LineTo(new Point(width, height), isStroked: false, isSmoothJoin: false);

            context.BeginFigure(new Point(0, bottom), isFilled: true, isClosed: true);
            context.LineTo(new Point(0, 0), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(width, 0), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(width, bottom), isStroked: true, isSmoothJoin: true);
            context.BezierTo(new Point(mid, midTop), // control point 1
                             new Point(mid, midBottom), // control point 2
                             new Point(0, bottom), // end point
                             isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Draws the largest circle that fits, centered in the box, as two half arcs between its
        /// leftmost and rightmost points. Two arcs are needed because a single arc cannot end at
        /// its own start. For 200x100, the radius is 50 and the arcs run from (50,50) to (150,50)
        /// and back.
        /// </summary>
        private static void createCircle(StreamGeometryContext context, double width, double height)
        {
            double radius = Math.Min(width, height) / 2;
            double left = (width / 2) - radius;
            double right = left + (radius * 2);
            double vertMid = (height / 2);

            context.BeginFigure(new Point(0, 0), isFilled: false, isClosed: false);
            context.LineTo(new Point(width, height), isStroked: false, isSmoothJoin: false);

            context.BeginFigure(new Point(left, vertMid), isFilled: true, isClosed: true);
            context.ArcTo(new Point(right, vertMid), 
                new Size(radius, radius), 0, isLargeArc: false, sweepDirection: SweepDirection.Clockwise, 
                isStroked: true, isSmoothJoin: true);
            context.ArcTo(new Point(left, vertMid), 
                new Size(radius, radius), 0, isLargeArc: false, sweepDirection: SweepDirection.Clockwise, 
                isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Draws the largest centered square; for example, 200x100 gives a side of 100 at left 50,
        /// top 0.
        /// </summary>
        private static void createSquare(StreamGeometryContext context, double width, double height)
        {
            double min = Math.Min(width, height);
            double left = (width - min) / 2;
            double top = (height - min) / 2;

            context.BeginFigure(new Point(0, 0), isFilled: false, isClosed: false);
            context.LineTo(new Point(width, height), isStroked: false, isSmoothJoin: false);

            context.BeginFigure(new Point(left, top), isFilled: true, isClosed: true);
            context.LineTo(new Point(left + min, top), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(left + min, top + min), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(left, top + min), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(left, top), isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Draws a hexagon filling the width-by-height box. Its top and bottom edges are inset by
        /// 15% of the width and its points are at the middle of the left and right sides; for
        /// 200x100 the top runs from (30,0) to (170,0) and the points are (0,50) and (200,50).
        /// </summary>
        private static void createPreparation(StreamGeometryContext context, double width, double height)
        {
            double left = 0;
            double angle = PreparationAnglePercent * width;
            double right = width - angle;
            double top = 0;
            double mid = height / 2;
            double bottom = height;

            context.BeginFigure(new Point(angle, top), isFilled: true, isClosed: true);
            context.LineTo(new Point(right, top), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(width, mid), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(right, bottom), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(angle, bottom), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(left, mid), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(angle, top), isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Returns the space the actor takes as a Thickness on the side opposite the content;
        /// createActor reads it to place the figure. MiddleLeft and MiddleRight reserve a strip
        /// half the smaller dimension wide on the far side, so 100x60 with MiddleLeft gives Right
        /// 30 and the actor fills x 70 to 100. Top alignments reserve the bottom 70% of the height
        /// and bottom alignments the top 70%. MiddleCenter and all other values give zero, and the
        /// actor fills the whole box.
        /// </summary>
        internal static Thickness GetActorMargin(double width, double height, System.Drawing.ContentAlignment contentAlignment)
        {
            if (contentAlignment == System.Drawing.ContentAlignment.MiddleLeft || 
                contentAlignment == System.Drawing.ContentAlignment.MiddleRight)
            {
                double min = Math.Min(height / 2, width / 2);
                if (contentAlignment == System.Drawing.ContentAlignment.MiddleLeft)
                    return new Thickness(0, 0, min, 0);
                else
                    return new Thickness(min, 0, 0, 0);
            }
            else if (contentAlignment == System.Drawing.ContentAlignment.MiddleCenter)
                return new Thickness(0);
            else
            {
                double difY = height * ActorHeightPercent;
                if (contentAlignment == System.Drawing.ContentAlignment.TopCenter ||
                    contentAlignment == System.Drawing.ContentAlignment.TopLeft ||
                    contentAlignment == System.Drawing.ContentAlignment.TopRight)
                {
                    return new Thickness(0, 0, 0, difY);
                }
                else if (contentAlignment == System.Drawing.ContentAlignment.BottomCenter ||
                    contentAlignment == System.Drawing.ContentAlignment.BottomLeft ||
                    contentAlignment == System.Drawing.ContentAlignment.BottomRight)
                {
                    return new Thickness(0, difY, 0, 0);
                }
                else
                    return new Thickness(0);
            }
        }

        // Y coordinate of the actor's hands.  See createActor.
        internal static double GetActorArmY2(double actorWidth, double actorHeight, double actorY)
        {
            // Repeats createActor's steps so the result matches where the hands are drawn. A
            // 60x120 actor at y 0 has a head of 40 and a body of 40, which puts the hands at 40 +
            // 26.67 = 66.67.
            double headHeight = getActorHeadHeight(actorWidth, actorHeight);
            double bodyHeight = getActorBodyHeight(actorHeight, headHeight);
            return getActorArmY2(bodyHeight, actorY + headHeight);
        }

        // Distance from actor's left midline to wrist.  See createActor.
        internal static double GetActorArmWidth(double actorWidth, double actorHeight)
        {
            // The half span of the arms is 1.5 head radii. In the 60x120 example this is 30, so
            // the hands reach both sides of the actor.
            double headHeight = getActorHeadHeight(actorWidth, actorHeight);
            return getActorArmWidth(headHeight / 2);
        }

        private static double getActorHeadHeight(double actorWidth, double actorHeight)
        {
            // The head is a third of the height, capped at two thirds of the width for narrow
            // actors; for example, 30x120 gives min(40, 20) = 20.
            return Math.Min(actorHeight * 1 / 3, actorWidth * 2 / 3);
        }
        private static double getActorArmY2(double bodyHeight, double bodyY)
        {
            return bodyY + (bodyHeight * 2 / 3);
        }
        private static double getActorBodyHeight(double actorHeight, double headHeight)
        {
            // The body and the legs split what the head leaves equally, so head + 2 * body always
            // equals actorHeight.
            return (actorHeight - headHeight) / 2;
        }
        private static double getActorArmWidth(double headRadius)
        {
            return headRadius * 1.5;
        }

        /// <summary>
        /// Places the figure in the box from GetActorMargin. The head is drawn as a closed, filled
        /// circle, and the body, legs and arms as one open polyline that uses unstroked moves to
        /// jump between limbs.
        /// </summary>
        private static void createActor(StreamGeometryContext context, double width, double height, System.Drawing.ContentAlignment contentAlignment)
        {
            // compute the actor's bounds within the shape, depending on the content alignment
            Thickness pad = GetActorMargin(width, height, contentAlignment);
            double actorWidth;
            // A non-zero horizontal margin means the actor occupies only that strip; otherwise it
            // spans the full width. The vertical margin works the same way for height.
            if(pad.Left > 0 || pad.Right > 0)
                actorWidth = pad.Left + pad.Right;
            else
                actorWidth = width;
            double actorHeight;
            if(pad.Top > 0 || pad.Bottom > 0)
                actorHeight = pad.Top + pad.Bottom;
            else
                actorHeight = height;
            // With a left margin the actor sits at x 0, with a right margin it sits at width -
            // Right, and otherwise it is centered.
            double actorX;
            if (pad.Left > 0)
                actorX = 0;
            else if (pad.Right > 0)
                actorX = width - pad.Right;
            else
                actorX = (width / 2) - (actorWidth / 2);
            // A Top margin puts the actor at y 0, and a Bottom margin puts it at height - Bottom,
            // which is 0.3 of the height for top-aligned content.
            double actorY;
            if (pad.Top > 0)
                actorY = 0;
            else if (pad.Bottom > 0)
                actorY = height - pad.Bottom;
            else
                actorY = 0;

            double headHeight = getActorHeadHeight(actorWidth, actorHeight);
            double bodyHeight = getActorBodyHeight(actorHeight, headHeight);

            // For a 60x120 actor at (0,0), the head and body are both 40. The spine runs from y 40
            // to 80 and the feet reach 120, with bodyTop reused as the leg drop.
            double bodyTop = bodyHeight; // distance between bodyY and head
            double by = actorY + headHeight;
            double legsY = by + bodyHeight;
            double legsY2 = legsY + bodyTop;

            double headRadius = headHeight / 2;
            double x = actorX + (actorWidth / 2);
            double circleL = x - headRadius;
            // circleL is the head's leftmost point. headBottomTan and headTopTan serve as the x
            // positions of the left and right feet, one head radius either side of the centerline:
            // 10 and 50 in the example.
            double headBottomTan = x - headRadius;
            double headTopTan = x + headRadius;

            double armWidth = getActorArmWidth(headRadius);
            double bodyLeft = x - armWidth;
            double bodyRight = x + armWidth;
            // The arms meet the spine a third of the way down the body and end two thirds down, at
            // 53.33 and 66.67 in the example, with the hands at x 0 and 60.
            double arms2Y = by + (bodyHeight * 1 / 3);
            double arms2Y2 = getActorArmY2(bodyHeight, by);

            context.BeginFigure(new Point(0, 0), isFilled: false, isClosed: false);
            context.LineTo(new Point(width, height), isStroked: false, isSmoothJoin: false);

            context.BeginFigure(new Point(circleL, actorY + headRadius), isFilled: true, isClosed: true);
            context.ArcTo(new Point(circleL + (headRadius * 2), actorY + headRadius), new Size(headRadius, headRadius),
                0, isLargeArc: false, sweepDirection: SweepDirection.Clockwise, isStroked: true, isSmoothJoin: true);
            context.ArcTo(new Point(circleL, actorY + headRadius), new Size(headRadius, headRadius),
                0, isLargeArc: false, sweepDirection: SweepDirection.Clockwise, isStroked: true, isSmoothJoin: true);

            // The polyline draws the spine from neck to hip, then jumps unstroked to the left foot
            // and draws the left leg back to the hip. It continues with the right leg, jumps
            // unstroked to the left hand, and draws both arms through the spine point.
            context.BeginFigure(new Point(x, by), isFilled: false, isClosed: false);
            context.LineTo(new Point(x, legsY), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(headBottomTan, legsY2), isStroked: false, isSmoothJoin: false);
            context.LineTo(new Point(x, legsY), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(headTopTan, legsY2), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(bodyLeft, arms2Y2), isStroked: false, isSmoothJoin: false);
            context.LineTo(new Point(x, arms2Y), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(bodyRight, arms2Y2), isStroked: true, isSmoothJoin: true);
        }

        /// <summary>
        /// Draws a sheet whose lower right corner is cut by a rounded curve, plus a separate open
        /// curve for the curled flap. For 100x100, the outline starts at (100,82) and curves to
        /// (82,100) with control points at 88. It then runs around the bottom, left and top edges
        /// back to the start.
        /// </summary>
        private static void createNote(StreamGeometryContext context, double width, double height)
        {
            double curve = CustomShape.NoteCornerPercent;
            double bottom = height - (height * curve);
            double right = width - (width * curve);
            double curve2 = curve * 2 / 3;
            double bottom2 = height - (height * curve2);
            double right2 = width - (width * curve2);
            double curve3 = 0.3 * curve;
            double semiPercent = 0.3;

            context.BeginFigure(new Point(width, bottom), isFilled: true, isClosed: true);
            context.BezierTo(new Point(width, bottom2), // control point 1
                             new Point(right2, height), // control point 2
                             new Point(right, height), // end point
                             isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(0, height), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(0, 0), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(width, 0), isStroked: true, isSmoothJoin: true);
            context.LineTo(new Point(width, bottom), isStroked: true, isSmoothJoin: true);

            // The flap curls from (82,100) in to about (87.4,87.4) and back out to (100,82). Both
            // offsets are 5.4 here, because curve * semiPercent and curve3 are the same fraction.
            context.BeginFigure(new Point(right, height), isFilled: false, isClosed: false);
            context.BezierTo(new Point(right + (width * curve * semiPercent), height),
                             new Point(right + (width * curve * semiPercent), bottom + (height * curve3)), 
                             new Point(right + (width * curve3), bottom + (height * curve3)),
                             isStroked: true, isSmoothJoin: true);
            context.BezierTo(new Point(right + (width * curve3), bottom + (height * curve * semiPercent)),
                             new Point(width, bottom + (height * curve * semiPercent)),
                             new Point(width, bottom),
                             isStroked: true, isSmoothJoin: true);
        }
    }
}
