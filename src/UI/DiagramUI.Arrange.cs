/*
 * Arranges the selected shapes and lines through pairs of command handlers. Each canX method says
 * whether command X can run, and for toggles it also sets the ribbon button's check mark. Each
 * executeX does the work inside a model transaction named after the command and commits only when
 * something changed. Alignment, distribution and same-size all measure parts through getPartRect,
 * which gives a normalized box for items, for groups (the union of their subitems) and for lines
 * (the extent of their points). Moves go through movePartRelative, which shares one visited set
 * per command so that a part reached both directly and through a selected group moves only once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
    // UI elements and Diagram UI services
    partial class DiagramUI : NotifyPropertyChanged, IInterfaceScope, IWeakEventListener

    {
        #region Item Ordering

        /// <summary>
        /// Decides whether Bring Forward is enabled. The two lambdas handed to
        /// canChangeSelectionOrder take a selected line or item with its current index. Each
        /// reports whether that index is still below the next index OrderHelper computes from the
        /// diagram info. Lines and items are checked by separate OrderHelper methods.
        /// </summary>
        private bool canBringForward(ICommand command, object parameter)
        {
            return canChangeSelectionOrder((line, oldIndex) =>
            {
                return oldIndex < OrderHelper.GetNextLineIndex(mDiagramControl.DiagramInfo, line);
            },
            (item, oldIndex) =>
            {
                return oldIndex < OrderHelper.GetNextItemIndex(mDiagramControl.DiagramInfo, item);
            });
        }

        /// <summary>
        /// Runs Bring Forward on the selection through changeSelectionOrder, passing the line and
        /// item overloads of OrderHelper.BringForward. Returns true whenever the command was
        /// allowed to run, even if no part moved; the transaction is committed only when
        /// changeSelectionOrder reports a change.
        /// </summary>
        private bool executeBringForward(ICommand command, object parameter)
        {
            if (Enabled && mDiagramControl.SelectedParts.Count > 0)
            {
                // The transaction is named with the command's display text.
                using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    if (changeSelectionOrder(OrderHelper.BringForward, OrderHelper.BringForward))
                        trans.Commit();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Send to Back is enabled while some selected part's index is above the back-most index
        /// OrderHelper gives for it.
        /// </summary>
        private bool canSendToBack(ICommand command, object parameter)
        {
            return canChangeSelectionOrder((line, oldIndex) =>
            {
                return oldIndex > OrderHelper.GetBackLineIndex(mDiagramControl.DiagramInfo, line);
            },
            (item, oldIndex) =>
            {
                return oldIndex > OrderHelper.GetBackItemIndex(mDiagramControl.DiagramInfo, item);
            });
        }

        /// <summary>
        /// Same pattern as executeBringForward, using OrderHelper.SendToBack for both lines and
        /// items.
        /// </summary>
        private bool executeSendToBack(ICommand command, object parameter)
        {
            if (Enabled && mDiagramControl.SelectedParts.Count > 0)
            {
                using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    if (changeSelectionOrder(OrderHelper.SendToBack, OrderHelper.SendToBack))
                        trans.Commit();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares against the previous index rather than the back index, so Send Backward is
        /// enabled while any part can still step down one place.
        /// </summary>
        private bool canSendBackward(ICommand command, object parameter)
        {
            return canChangeSelectionOrder((line, oldIndex) =>
            {
                return oldIndex > OrderHelper.GetPreviousLineIndex(mDiagramControl.DiagramInfo, line);
            },
            (item, oldIndex) =>
            {
                return oldIndex > OrderHelper.GetPreviousItemIndex(mDiagramControl.DiagramInfo, item);
            });
        }

        /// <summary>
        /// Same pattern as executeBringForward, using OrderHelper.SendBackward.
        /// </summary>
        private bool executeSendBackward(ICommand command, object parameter)
        {
            if (Enabled && mDiagramControl.SelectedParts.Count > 0)
            {
                using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    if (changeSelectionOrder(OrderHelper.SendBackward, OrderHelper.SendBackward))
                        trans.Commit();
                }
                return true;
            }

            return false;
        }

        #endregion Item Ordering

        #region Alignment

        /// <summary>
        /// An align command is enabled only when three things hold: it is one of the six
        /// alignments, there is a primary selected part to align to, and at least one other
        /// selected part is not already aligned with it. A single selected part therefore leaves
        /// alignment disabled.
        /// </summary>
        private bool canAlignParts(ICommand command, object parameter)
        {
            if (!Enabled || mDiagramControl.SelectedParts.Count <= 0)
                return false;

            Func<System.Windows.Rect, System.Windows.Rect, bool> alignComparison = getAlignmentComparison(command);
            if (alignComparison == null)
                return false;

            // SelectedPart is the reference that every other part is aligned to; it is never
            // moved.
            Part baseItem = mDiagramControl.SelectedPart;
            if (baseItem == null)
                return false;

            System.Windows.Rect baseRect = getPartRect(baseItem.Data);

            foreach (Part item in mDiagramControl.SelectedParts)
            {
                if (item != baseItem && !alignComparison(baseRect, getPartRect(item.Data)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For each selected part other than the primary one, compares its rect with the primary
        /// part's rect. If they differ on the chosen edge or centre, the part is shifted by the
        /// offset from getAlignmentOffsetter. The reference rect is read once and each part's rect
        /// is taken before its own move, so earlier moves do not change the target.
        /// </summary>
        private bool executeAlignParts(ICommand command, object parameter)
        {
            Func<System.Windows.Rect, System.Windows.Rect, bool> alignComparison = getAlignmentComparison(command);
            Func<System.Windows.Rect, System.Windows.Rect, Point> alignOffsetter = getAlignmentOffsetter(command);
            if (alignComparison == null || alignOffsetter == null)
                return false;

            using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
            {
                bool changeMade = false;
                Part baseItem = mDiagramControl.SelectedPart;
                if (baseItem != null)
                {
                    System.Windows.Rect baseRect = getPartRect(baseItem.Data);
                    // Shared across the whole loop, so a part that is both selected and inside a
                    // selected group is moved once, not twice.
                    HashSet<object> visitedSubitems = null;
                    foreach (Part item in mDiagramControl.SelectedParts)
                    {
                        if (item != baseItem)
                        {
                            System.Windows.Rect rect = getPartRect(item.Data);
                            if (!alignComparison(baseRect, rect))
                            {
                                movePartRelative(item.Data, alignOffsetter(baseRect, rect), ref visitedSubitems);
                                changeMade = true;
                            }
                        }
                    }
                }

                if (changeMade)
                    trans.Commit();
            }

            // Returns true once the command is recognized, even when nothing needed to move.
            return true;
        }

        /// <summary>
        /// Translates a part by the given offset. movedParts is created on first use; after that, a
        /// call with a part already in the set returns at once. Groups do not change their own
        /// Location. Instead each subitem is moved recursively, and nested groups are reached
        /// through the same set.
        /// </summary>
        private void movePartRelative(object part, Point point, ref HashSet<object> movedParts)
        {
            if (movedParts == null)
                movedParts = new HashSet<object>();
            else if (movedParts.Contains(part))
                return;

            movedParts.Add(part);

            DiagramItem item = part as DiagramItem;
            if (item != null)
            {
                // A group's own Location is left alone because its box is derived from its
                // subitems (see getPartRect).
                if (!(item is DiagramGroup))
                    item.Location = new Point(item.Location.X + point.X, item.Location.Y + point.Y);

                if (item.IsGroup)
                {
                    foreach (Int64 subitemId in item.SubitemIds)
                    {
                        // Subitems are looked up by id in the diagram's item collection, and each
                        // is passed back into this method.
                        movePartRelative(Diagram.Items.GetById(subitemId), point, ref movedParts);
                    }
                }
            }
            else
            {
                DiagramLine line = part as DiagramLine;
                if (line != null)
                {
                    PointList points = line.Points;

                    Point minPoint = new Point(double.MaxValue, double.MaxValue);
                    foreach (Point p in points)
                    {
                        if (p.X < minPoint.X)
                            minPoint.X = p.X;

                        if (p.Y < minPoint.Y)
                            minPoint.Y = p.Y;
                    }

                    // Lines have no single location, so every point is shifted by the offset and
                    // the whole list is replaced through the Points setter.
                    Point[] adjustedPoints = new Point[points.Count];
                    for (int i = 0; i < adjustedPoints.Length; ++i)
                    {
                        adjustedPoints[i] = new Point(points[i].X + point.X, points[i].Y + point.Y);
                    }

                    line.Points = new PointList(adjustedPoints);
                }
            }
        }

        /// <summary>
        /// Grows or shrinks a part by the given width and height deltas, using the same once-only
        /// visited set as movePartRelative. Items keep their Location and change only their size.
        /// Groups are left unchanged, and unlike movePartRelative their subitems are not visited.
        /// </summary>
        private void resizePartRelative(object part, Point point, ref HashSet<object> movedParts)
        {
            if (movedParts == null)
                movedParts = new HashSet<object>();
            else if (movedParts.Contains(part))
                return;

            movedParts.Add(part);

            DiagramItem item = part as DiagramItem;
            if (item != null)
            {
                if (!(item is DiagramGroup))
                {
                    // A delta on an axis the item does not allow sizing on is set to zero, so that
                    // axis keeps its size.
                    if (!item.AllowHorizontalSizing)
                        point.X = 0;
                    if (!item.AllowVerticalSizing)
                        point.Y = 0;
                    // New sizes are clamped to 1..1000000: for example, Width 50 with a delta of
                    // -80 becomes 1, not -30.
                    if (point.X != 0)
                        item.Width = Math.Min(1000000, Math.Max(1, item.Width + point.X));
                    if (point.Y != 0)
                        item.Height = Math.Min(1000000, Math.Max(1, item.Height + point.Y));
                }
            }
            else
            {
                DiagramLine line = part as DiagramLine;
                if (line != null)
                {
                    PointList points = line.Points;

                    Point minPoint = new Point(double.MaxValue, double.MaxValue);
                    Point maxPoint = new Point(double.MinValue, double.MinValue);
                    foreach (Point p in points)
                    {
                        if (p.X < minPoint.X)
                            minPoint.X = p.X;

                        if (p.Y < minPoint.Y)
                            minPoint.Y = p.Y;

                        if (p.X > maxPoint.X)
                            maxPoint.X = p.X;

                        if (p.Y > maxPoint.Y)
                            maxPoint.Y = p.Y;
                    }

                    // Lines are scaled about the top-left corner of the box around their points.
                    double width = maxPoint.X - minPoint.X;
                    double height = maxPoint.Y - minPoint.Y;

                    // The new extent may shrink to 0, which collapses the line onto that corner on
                    // that axis, and is capped at 1000000.
                    double newwidth = Math.Min(1000000, Math.Max(0, width + point.X));
                    double newheight = Math.Min(1000000, Math.Max(0, height + point.Y));

                    Point[] adjustedPoints = new Point[points.Count];
                    for (int i = 0; i < adjustedPoints.Length; ++i)
                    {
                        double x = points[i].X;
                        double y = points[i].Y;

                        // Each point keeps its relative position in the box. With min X 0, width
                        // 10 and delta 5, a point at x 10 (fraction 1) ends at 15 and a point at x
                        // 4 ends at 6.
                        double relativeCenterX = width == 0 ? 0 : (x - minPoint.X) / width;
                        double relativeCenterY = height == 0 ? 0 : (y - minPoint.Y) / height;

                        adjustedPoints[i] = new Point(minPoint.X + relativeCenterX * newwidth, minPoint.Y + relativeCenterY * newheight);
                    }

                    line.Points = new PointList(adjustedPoints);
                }
            }
        }

        /// <summary>
        /// Maps each align command to a function giving how far a part must move so its chosen edge
        /// or centre meets the reference part's. Horizontal commands give only an X offset and
        /// vertical ones only a Y offset. Returns null for any other command, and callers treat
        /// null as not an alignment.
        /// </summary>
        private Func<System.Windows.Rect, System.Windows.Rect, Point> getAlignmentOffsetter(ICommand command)
        {
            if (command == DiagramCommands.AlignLefts)
            {
                return (baseRect, rect) => new Point(baseRect.X - rect.X, 0);
            }

            if (command == DiagramCommands.AlignRights)
            {
                return (baseRect, rect) => new Point(baseRect.Right - rect.Right, 0);
            }

            if (command == DiagramCommands.AlignCenters)
            {
                // Centres are X + Width / 2. With reference X 0 and Width 100 (centre 50), and
                // part X 80 and Width 40 (centre 100), the offset is -50.
                return (baseRect, rect) => new Point((baseRect.X + baseRect.Width / 2) - (rect.X + rect.Width / 2), 0);
            }

            if (command == DiagramCommands.AlignTops)
            {
                return (baseRect, rect) => new Point(0, baseRect.Y - rect.Y);
            }

            if (command == DiagramCommands.AlignBottoms)
            {
                return (baseRect, rect) => new Point(0, baseRect.Bottom - rect.Bottom);
            }

            if (command == DiagramCommands.AlignMiddles)
            {
                return (baseRect, rect) => new Point(0, (baseRect.Y + baseRect.Height / 2) - (rect.Y + rect.Height / 2));
            }

            return null;
        }

        /// <summary>
        /// Covers the same six cases as getAlignmentOffsetter; the returned test is true when the
        /// part already sits on the reference edge or centre. It uses exact double equality, so a
        /// part off by any fraction counts as unaligned and will be moved.
        /// </summary>
        private Func<System.Windows.Rect, System.Windows.Rect, bool> getAlignmentComparison(ICommand command)
        {
            if (command == DiagramCommands.AlignLefts)
            {
                return (baseRect, rect) => rect.X == baseRect.X;
            }

            if (command == DiagramCommands.AlignRights)
            {
                return (baseRect, rect) => rect.Right == baseRect.Right;
            }

            if (command == DiagramCommands.AlignCenters)
            {
                return (baseRect, rect) => rect.X + rect.Width / 2 == baseRect.X + baseRect.Width / 2;
            }

            if (command == DiagramCommands.AlignTops)
            {
                return (baseRect, rect) => rect.Y == baseRect.Y;
            }

            if (command == DiagramCommands.AlignBottoms)
            {
                return (baseRect, rect) => rect.Bottom == baseRect.Bottom;
            }

            if (command == DiagramCommands.AlignMiddles)
            {
                return (baseRect, rect) => rect.Y + rect.Height / 2 == baseRect.Y + baseRect.Height / 2;
            }

            return null;
        }

        /// <summary>
        /// Returns a box with non-negative width and height for a diagram item, group or line.
        /// Anything else falls through to a default Rect at 0,0 with zero size, and so do a group
        /// with no subitems and a line whose Points is null.
        /// </summary>
        private System.Windows.Rect getPartRect(object part)
        {
            DiagramItem item = part as DiagramItem;
            if (item != null)
            {
                if (item is DiagramGroup)
                {
                    // A group's box is the union of its subitems' boxes, found recursively, so
                    // nested groups are covered too.
                    if (item.SubitemIds.Count > 0)
                    {
                        double minLeft = double.MaxValue;
                        double minTop = double.MaxValue;
                        double maxRight = double.MinValue;
                        double maxBottom = double.MinValue;

                        foreach (Int64 id in item.SubitemIds)
                        {
                            System.Windows.Rect r = getPartRect(Diagram.Items.GetById(id));
                            if (r.Left < minLeft)
                                minLeft = r.Left;
                            if (r.Right > maxRight)
                                maxRight = r.Right;
                            if (r.Top < minTop)
                                minTop = r.Top;
                            if (r.Bottom > maxBottom)
                                maxBottom = r.Bottom;
                        }

                        return new System.Windows.Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
                    }
                }
                else
                {
                    Node node = mDiagramControl.PartManager.FindNodeForData(item, mDiagramControl.Model);
                    if (node != null)
                    {
                        System.Windows.Rect bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(node.SelectionElement);
                    }

                    // Width or Height may be negative, and the rect is normalized by moving its
                    // origin back by that amount. For example, Location (50, 20) with Width -30
                    // and Height 10 gives X 20, Y 20, width 30, height 10.
                    if (item.Width >= 0)
                    {
                        if (item.Height >= 0)
                            return new System.Windows.Rect(item.Location.X, item.Location.Y, item.Width, item.Height);
                        else
                            return new System.Windows.Rect(item.Location.X, item.Location.Y + item.Height, item.Width, -item.Height);
                    }
                    else
                    {
                        if (item.Height >= 0)
                            return new System.Windows.Rect(item.Location.X + item.Width, item.Location.Y, -item.Width, item.Height);
                        else
                            return new System.Windows.Rect(item.Location.X + item.Width, item.Location.Y + item.Height, -item.Width, -item.Height);
                    }
                }
            }
            else
            {
                DiagramLine line = part as DiagramLine;
                if (line != null && line.Points != null)
                {
                    // The variables are used as they stand: left collects the smallest X, top the
                    // largest X, right the smallest Y and bottom the largest Y. The returned rect
                    // therefore spans from (min X, min Y) to (max X, max Y).
                    double left = double.MaxValue;
                    double right = double.MaxValue;
                    double top = double.MinValue;
                    double bottom = double.MinValue;

                    foreach (Point p in line.Points)
                    {
                        if (p.X < left)
                            left = p.X;
                        if (p.X > top)
                            top = p.X;
                        if (p.Y < right)
                            right = p.Y;
                        if (p.Y > bottom)
                            bottom = p.Y;
                    }

                    return new System.Windows.Rect(left, right, top - left, bottom - right);
                }
            }

            return new System.Windows.Rect();
        }

        #endregion Alignment

        #region Distribution

        /// <summary>
        /// Distribution needs at least two selected parts.
        /// </summary>
        private bool canDistributeHorizontally(ICommand command, object parameter)
        {
            return Enabled && mDiagramControl.SelectedParts.Count > 1;
        }

        /// <summary>
        /// Spreads the selected parts so the horizontal gaps between them are equal while keeping
        /// the overall span. The gap is the distance from the leftmost left edge to the rightmost
        /// right edge, minus the sum of the widths, divided by the number of gaps.
        /// </summary>
        private bool executeDistributeHorizontally(ICommand command, object parameter)
        {
            if (Enabled && mDiagramControl.SelectedParts.Count > 1)
            {
                using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    bool changeMade = false;

                    List<KeyValuePair<System.Windows.Rect, Part>> rectToPart = new List<KeyValuePair<System.Windows.Rect, Part>>(mDiagramControl.SelectedParts.Count);

                    double left = double.MaxValue;
                    double right = double.MinValue;
                    double totalWidth = 0;
                    foreach (Part p in mDiagramControl.SelectedParts)
                    {
                        System.Windows.Rect rect = getPartRect(p.Data);
                        if (rect.X < left)
                            left = rect.X;
                        if (rect.Right > right)
                            right = rect.Right;
                        totalWidth += rect.Width;

                        rectToPart.Add(new KeyValuePair<System.Windows.Rect, Part>(rect, p));
                    }

                    // Parts are placed in order of their left edge.
                    rectToPart.Sort((x, y) => x.Key.X.CompareTo(y.Key.X));

                    // For example, parts spanning 0–10, 30–50 and 90–100 give a span of 100 and
                    // total widths of 40, so the gap is (100 - 40) / 2 = 30.
                    double gap = (right - left - totalWidth) / (rectToPart.Count - 1);
                    // NaN means no part has been placed yet; the first part in order stays where
                    // it is and only supplies its right edge.
                    double leftSide = double.NaN;
                    HashSet<object> visitedSubitems = null;
                    // The loop stops before the last part, which also stays put. In the example
                    // the middle part moves from 30 to 40 and ends at 60, which leaves a gap of 30
                    // before the last part at 90.
                    for (int i = 0; i < rectToPart.Count - 1; ++i)
                    {
                        KeyValuePair<System.Windows.Rect, Part> pair = rectToPart[i];
                        if (!double.IsNaN(leftSide))
                        {
                            double newLeft = leftSide + gap;
                            if (pair.Key.X != newLeft)
                            {
                                movePartRelative(pair.Value.Data, new Point(newLeft - pair.Key.X, 0), ref visitedSubitems);
                                changeMade = true;
                            }
                            // The right edge is taken after the move, so the next part is placed
                            // against the shifted position.
                            leftSide = pair.Key.Right + (newLeft - pair.Key.X);
                        }
                        else
                        {
                            leftSide = pair.Key.Right;
                        }
                    }

                    if (changeMade)
                        trans.Commit();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Distribution needs at least two selected parts.
        /// </summary>
        private bool canDistributeVertically(ICommand command, object parameter)
        {
            return Enabled && mDiagramControl.SelectedParts.Count > 1;
        }

        /// <summary>
        /// Vertical version of executeDistributeHorizontally, sorting by top edge and spacing by
        /// heights. For example, parts spanning 0–20, 25–35 and 60–80 give a gap of (80 - 50) / 2 =
        /// 15, so the middle part moves from 25 to 35 while the first and last stay.
        /// </summary>
        private bool executeDistributeVertically(ICommand command, object parameter)
        {
            if (Enabled && mDiagramControl.SelectedParts.Count > 1)
            {
                using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    bool changeMade = false;

                    List<KeyValuePair<System.Windows.Rect, Part>> rectToPart = new List<KeyValuePair<System.Windows.Rect, Part>>(mDiagramControl.SelectedParts.Count);

                    double top = double.MaxValue;
                    double bottom = double.MinValue;
                    double totalHeight = 0;
                    foreach (Part p in mDiagramControl.SelectedParts)
                    {
                        System.Windows.Rect rect = getPartRect(p.Data);
                        if (rect.Y < top)
                            top = rect.Y;
                        if (rect.Bottom > bottom)
                            bottom = rect.Bottom;
                        totalHeight += rect.Height;

                        rectToPart.Add(new KeyValuePair<System.Windows.Rect, Part>(rect, p));
                    }

                    rectToPart.Sort((x, y) => x.Key.Y.CompareTo(y.Key.Y));

                    double gap = (bottom - top - totalHeight) / (rectToPart.Count - 1);
                    double topSide = double.NaN;
                    HashSet<object> visitedSubitems = null;
                    for (int i = 0; i < rectToPart.Count - 1; ++i)
                    {
                        KeyValuePair<System.Windows.Rect, Part> pair = rectToPart[i];
                        if (!double.IsNaN(topSide))
                        {
                            double newTop = topSide + gap;
                            if (pair.Key.Y != newTop)
                            {
                                movePartRelative(pair.Value.Data, new Point(0, newTop - pair.Key.Y), ref visitedSubitems);
                                changeMade = true;
                            }
                            // The bottom edge is taken after the move, as in the horizontal case.
                            topSide = pair.Key.Bottom + (newTop - pair.Key.Y);
                        }
                        else
                        {
                            topSide = pair.Key.Bottom;
                        }
                    }

                    if (changeMade)
                        trans.Commit();
                }

                return true;
            }

            return false;
        }

        #endregion Distribution

        #region Resize

        /// <summary>
        /// Enabled when there is a selection and some selected part after the first one enumerated
        /// is not a group. The first part in SelectedParts is the size source, and it need not be
        /// SelectedPart.
        /// </summary>
        private bool canMakeSameSize(ICommand command, object parameter)
        {
            if (Enabled && mDiagramControl.SelectedPart != null)
            {
                Part basePart = null;
                foreach (Part p in mDiagramControl.SelectedParts)
                {
                    if (basePart == null)
                    {
                        basePart = p;
                    }
                    else if (p != basePart && !(p.Data is DiagramGroup))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// MakeSameWidth sets only widths, MakeSameHeight only heights, and MakeSameSize both,
        /// copying from the first part enumerated in SelectedParts. Groups are skipped. Items have
        /// Width and Height set directly. Lines are changed only when neither end is attached to an
        /// item, and they are stretched about the top-left corner of their box.
        /// </summary>
        private bool executeMakeSameSize(ICommand command, object parameter)
        {
            if (!Enabled)
                return false;

            bool sameWidth = command == DiagramCommands.MakeSameWidth || command == DiagramCommands.MakeSameSize;
            bool sameHeight = command == DiagramCommands.MakeSameHeight || command == DiagramCommands.MakeSameSize;

            using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
            {
                Part basePart = null;
                System.Windows.Rect targetRect = new System.Windows.Rect();
                bool changeMade = false;

                foreach (Part p in mDiagramControl.SelectedParts)
                {
                    if (basePart == null)
                    {
                        basePart = p;
                        // The size source is measured with getPartRect, so a source with a
                        // negative Width contributes its absolute width.
                        targetRect = getPartRect(basePart.Data);
                    }
                    else if (p != basePart && !(p.Data is DiagramGroup))
                    {
                        System.Windows.Rect r = getPartRect(p.Data);

                        // A part whose box already equals the target in both position and size is
                        // skipped.
                        if (r != targetRect)
                        {
                            DiagramItem item = p.Data as DiagramItem;
                            if (item != null)
                            {
                                if (sameWidth && r.Width != targetRect.Width)
                                {
                                    item.Width = targetRect.Width;
                                    changeMade = true;
                                }

                                if (sameHeight && r.Height != targetRect.Height)
                                {
                                    item.Height = targetRect.Height;
                                    changeMade = true;
                                }
                            }
                            else
                            {
                                DiagramLine line = p.Data as DiagramLine;
                                // Only lines whose FromItemId and ToItemId are both 0 are resized;
                                // all other lines are left as they are.
                                if (line != null && line.FromItemId == 0 && line.ToItemId == 0)
                                {
                                    Point[] points = new Point[line.Points.Count];
                                    for (int i = 0; i < points.Length; ++i)
                                    {
                                        double x = line.Points[i].X;
                                        double y = line.Points[i].Y;

                                        if (sameWidth && r.Width != 0)
                                        {
                                            // Each coordinate is mapped to its fraction of the old
                                            // box and then onto the target size from the same
                                            // corner. With r.X 10, r.Width 20 and a target width
                                            // of 40, a point at x 15 (fraction 0.25) moves to 20.
                                            x = (x - r.X) / r.Width;
                                            x = x * targetRect.Width + r.X;
                                        }

                                        if (sameHeight && r.Height != 0)
                                        {
                                            y = (y - r.Y) / r.Height;
                                            y = y * targetRect.Height + r.Y;
                                        }

                                        points[i] = new Point(x, y);
                                    }

                                    line.Points = new PointList(points);
                                    changeMade = true;
                                }
                            }
                        }
                    }
                }

                if (changeMade)
                    trans.Commit();
            }

            return true;
        }

        #endregion Resize

        #region Toggles

        /// <summary>
        /// When the ribbon passes a checkable parameter, its check mark is set to the current
        /// ShowGrid value and marked handled, so the button shows the current state each time the
        /// command is queried.
        /// </summary>
        private bool canToggleGridlines(ICommand command, object parameter)
        {
            if (Enabled)
            {
                ICheckableCommandParameter parm = parameter as ICheckableCommandParameter;
                if (parm != null)
                {
                    parm.IsChecked = Diagram.ShowGrid;
                    parm.Handled = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Flips ShowGrid inside a transaction, updates the ribbon check mark to match, and writes
        /// the new value to the DefaultShowGrid setting. Always commits, because a toggle always
        /// changes the value.
        /// </summary>
        private bool executeToggleGridlines(ICommand command, object parameter)
        {
            if (Enabled)
            {
                using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    bool newValue = !Diagram.ShowGrid;
                    Diagram.ShowGrid = newValue;

                    ICheckableCommandParameter parm = parameter as ICheckableCommandParameter;
                    if (parm != null)
                    {
                        parm.IsChecked = newValue;
                        parm.Handled = true;
                    }

                    Properties.Settings.Default.DefaultShowGrid = newValue;

                    trans.Commit();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The button is checked only when the snap mode is SnapToGrid, so it shows unchecked in
        /// Snaplines mode.
        /// </summary>
        private bool canToggleSnapToGrid(ICommand command, object parameter)
        {
            if (Enabled)
            {
                ICheckableCommandParameter parm = parameter as ICheckableCommandParameter;
                if (parm != null)
                {
                    parm.IsChecked = Diagram.SnapMode == DiagramSnapMode.SnapToGrid;
                    parm.Handled = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Switches between SnapToGrid and NoSnapping; from Snaplines mode it goes to SnapToGrid.
        /// The resulting mode is copied into DefaultSnapMode.
        /// </summary>
        private bool executeToggleSnapToGrid(ICommand command, object parameter)
        {
            if (Enabled)
            {
                using (ModelTransaction trans = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    bool isChecked;
                    if (Diagram.SnapMode == DiagramSnapMode.SnapToGrid)
                    {
                        Diagram.SnapMode = DiagramSnapMode.NoSnapping;
                        isChecked = false;
                    }
                    else
                    {
                        Diagram.SnapMode = DiagramSnapMode.SnapToGrid;
                        isChecked = true;
                    }

                    ICheckableCommandParameter parm = parameter as ICheckableCommandParameter;
                    if (parm != null)
                    {
                        parm.IsChecked = isChecked;
                        parm.Handled = true;
                    }

                    Properties.Settings.Default.DefaultSnapMode = Diagram.SnapMode;

                    trans.Commit();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The button is checked only in Snaplines mode. Since snap mode is a single value,
        /// snaplines and snap-to-grid are never shown checked together.
        /// </summary>
        private bool canToggleSnaplines(ICommand command, object parameter)
        {
            if (Enabled)
            {
                ICheckableCommandParameter parm = parameter as ICheckableCommandParameter;
                if (parm != null)
                {
                    parm.IsChecked = Diagram.SnapMode == DiagramSnapMode.Snaplines;
                    parm.Handled = true;
                }

                return true;
            }

            return false;
        }

        #endregion Toggles
    }
}
