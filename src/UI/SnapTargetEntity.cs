/*
 * Tracks one diagram node as a target that a dragged shape can snap to. It offers guide lines at
 * the node's edges, at optional outer and inner margins, and at extra lines read from attached
 * properties on the node's visual. Recalculate derives every line position from the inherited edge
 * values. UpdateSnapOffsets compares a source entity's edges with those positions, stores a
 * distance for each line and returns the smallest offset on each axis. Every stored value raises a
 * property change under its property name. Margin lines are created and removed only through
 * EnableOuterMarginLines and EnableInnerMarginLines, which also attach and detach a margin-change
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Northwoods.GoXam;
using System.Windows.Controls;
using Northwoods.GoXam.Model;
using System.Windows;
using System.ComponentModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
 class SnapTargetEntity : SnapSourceEntity
  {

    private Node mNode;

    /// <summary>
    /// Holds only the extra lines whose Show flag was set at construction; the four Extra* arrays
    /// below are indexed in step with it.
    /// </summary>
    private ExtraSnapline[] mExtraSnaplineInfos;
    /// <summary>
    /// True only while the matching Enable property is on and the node's attached flag allows it;
    /// Recalculate and UpdateSnapOffsets skip margin lines while false.
    /// </summary>
    private bool mShowOuterMargin, mShowInnerMargin;
    private Thickness mOuterMarginThickness, mInnerMarginThickness;
    /// <summary>
    /// Outer and inner positions keep their default values until that margin is first shown.
    /// </summary>
    private double mOuterLeft, mOuterTop, mOuterRight, mOuterBottom;
    private double mInnerLeft, mInnerTop, mInnerRight, mInnerBottom;
    private double[] mExtraPositions, mExtraMargin1Positions, mExtraMargin2Positions;
    /// <summary>
    /// A distance of double.MaxValue means the line has no usable snap; every UpdateSnapOffsets
    /// call rewrites these values.
    /// </summary>
    private double mLeftDistance, mTopDistance, mRightDistance, mBottomDistance;
    private double mCenterXDistance, mCenterYDistance;
    private double mOuterLeftDistance, mOuterTopDistance, mOuterRightDistance, mOuterBottomDistance;
    private double mInnerLeftDistance, mInnerTopDistance, mInnerRightDistance, mInnerBottomDistance;
    private double[] mExtraDistances;
    private bool mShowInnerHorizontalMargins, mShowInnerVerticalMargins;
    /// <summary>
    /// The node flags are read once in the constructor, while the Enable flags hold the caller's
    /// latest request.
    /// </summary>
    private bool mNodeHasOuterMarginLines, mNodeHasInnerMarginLines;
    private bool mEnableOuterMarginLines, mEnableInnerMarginLines;

    public SnapTargetEntity(Node node, DiagramControl diagram, bool enableOuterMargins, bool enableInnerMargins) : base(node)
    {
      mNode = node;
      mDiagram = diagram;
      mNodeHasOuterMarginLines = DiagramControl.GetShowOuterMarginSnaplines(mNode.VisualElement);
      mNodeHasInnerMarginLines = DiagramControl.GetShowInnerMarginSnaplines(mNode.VisualElement);
      mOuterMarginThickness = DiagramControl.GetOuterSnaplineMargin(mNode.VisualElement);
      mInnerMarginThickness = DiagramControl.GetInnerSnaplineMargin(mNode.VisualElement);
      mShowInnerHorizontalMargins = true;
      mShowInnerVerticalMargins = true;

      // Null entries and entries with Show off are dropped, so a list holding only hidden lines
      // gives the same empty array as a missing list.
      ExtraSnaplineList extraList = DiagramControl.GetExtraSnaplines(mNode.VisualElement);

      if (extraList != null && extraList.Count > 0)
      {
        List<ExtraSnapline> snaplineSource = new List<ExtraSnapline>();

        foreach (ExtraSnapline info in extraList)
        {
          if (info != null && info.Show)
            snaplineSource.Add(info);
        }

        mExtraSnaplineInfos = snaplineSource.ToArray();
      }
      else mExtraSnaplineInfos = new ExtraSnapline[0];


      // Every extra distance starts at double.MaxValue; with no extra lines, all four fields share
      // one zero-length array and the loops over them do nothing.
      if (mExtraSnaplineInfos.Length > 0)
      {
        mExtraPositions = new double[mExtraSnaplineInfos.Length];
        mExtraDistances = new double[mExtraSnaplineInfos.Length];
        mExtraMargin1Positions = new double[mExtraSnaplineInfos.Length];
        mExtraMargin2Positions = new double[mExtraSnaplineInfos.Length];

        for (int i = 0; i < mExtraDistances.Length; i++) mExtraDistances[i] = double.MaxValue;
      }
      else mExtraPositions = mExtraDistances = mExtraMargin1Positions = mExtraMargin2Positions = new double[0];

      this.mLeftDistance = double.MaxValue;
      this.mTopDistance = double.MaxValue;
      this.mRightDistance = double.MaxValue;
      this.mBottomDistance = double.MaxValue;
      this.mCenterXDistance = double.MaxValue;
      this.mCenterYDistance = double.MaxValue;
      this.mOuterLeftDistance = double.MaxValue;
      this.mOuterTopDistance = double.MaxValue;
      this.mOuterRightDistance = double.MaxValue;
      this.mOuterBottomDistance = double.MaxValue;
      this.mInnerLeftDistance = double.MaxValue;
      this.mInnerTopDistance = double.MaxValue;
      this.mInnerRightDistance = double.MaxValue;
      this.mInnerBottomDistance = double.MaxValue;
      // Recalculate runs while both margin flags are still false, so only the edge and extra
      // positions are filled here; margin positions are computed once a margin is enabled.
      this.Recalculate();
      // The base lines must exist before the margin setters below run, because those setters
      // append to mSnaplines.
      createSnaplineVisuals();

      EnableOuterMarginLines = enableOuterMargins;
      EnableInnerMarginLines = enableInnerMargins;
    }

    public Node Node { get { return mNode; } }

    public bool EnableOuterMarginLines
    {
      get { return mEnableOuterMarginLines; }
      set
      {
        mEnableOuterMarginLines = value;
        // The margin shows only when the caller asks for it and the node opts in; comparing with
        // the current state makes a repeated set with the same outcome do nothing.
        bool newValue = mEnableOuterMarginLines && mNodeHasOuterMarginLines;
        if (newValue != mShowOuterMargin)
        {
          // The flag is set before Recalculate because Recalculate computes outer positions only
          // while it is true.
          mShowOuterMargin = newValue;
          if (newValue)
          {
            this.Recalculate();
            DependencyPropertyDescriptor d = DependencyPropertyDescriptor.FromProperty(DiagramControl.OuterSnaplineMarginProperty, typeof(DiagramControl));
            // This handler is removed again by clearOuterMarginLines when the lines are hidden.
            d.AddValueChanged(mNode.VisualElement, visual_OuterMarginChanged);
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.OuterLeft));
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.OuterTop));
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.OuterRight));
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.OuterBottom));
            NodeLayer layer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
            if (layer != null)
            {
              // The four outer lines were just appended, so the last four entries are the ones
              // placed on the layer.
              for (int i = mSnaplines.Count - 4; i < mSnaplines.Count; i++)
              {
                layer.Add(mSnaplines[i]);
              }
            }
          }
          else
          {
            clearOuterMarginLines();
          }
        }
      }
    }

    public bool EnableInnerMarginLines
    {
      get { return mEnableInnerMarginLines; }
      set
      {
        mEnableInnerMarginLines = value;
        bool newValue = mEnableInnerMarginLines && mNodeHasInnerMarginLines;
        if (newValue != mShowInnerMargin)
        {
          mShowInnerMargin = newValue;
          if (newValue)
          {
            // As with the outer margin, the flag is already set so that Recalculate fills in the
            // inner positions.
            this.Recalculate();
            DependencyPropertyDescriptor d = DependencyPropertyDescriptor.FromProperty(DiagramControl.InnerSnaplineMarginProperty, typeof(DiagramControl));
            d.AddValueChanged(mNode.VisualElement, visual_InnerMarginChanged);
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.InnerLeft));
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.InnerTop));
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.InnerRight));
            mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.InnerBottom));
            NodeLayer layer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
            if (layer != null)
            {
              for (int i = mSnaplines.Count - 4; i < mSnaplines.Count; i++)
              {
                layer.Add(mSnaplines[i]);
              }
            }
          }
          else
          {
            clearInnerMarginLines();
          }
        }
      }
    }

    public double OuterLeft { get { return mOuterLeft; } }
    public double OuterTop { get { return mOuterTop; } }
    public double OuterRight { get { return mOuterRight; } }
    public double OuterBottom { get { return mOuterBottom; } }
    public double InnerLeft { get { return mInnerLeft; } }
    public double InnerTop { get { return mInnerTop; } }
    public double InnerRight { get { return mInnerRight; } }
    public double InnerBottom { get { return mInnerBottom; } }
    /// <summary>
    /// These return the arrays themselves, so readers see the values written by each Recalculate
    /// without getting a new collection.
    /// </summary>
    public IList<double> ExtraPositions { get { return mExtraPositions; } }
    public IList<double> ExtraMargin1Positions { get { return mExtraMargin1Positions; } }
    public IList<double> ExtraMargin2Positions { get { return mExtraMargin2Positions; } }
    public double LeftDistance { get { return mLeftDistance; } }
    public double TopDistance { get { return mTopDistance; } }
    public double RightDistance { get { return mRightDistance; } }
    public double BottomDistance { get { return mBottomDistance; } }
    public double CenterXDistance { get { return mCenterXDistance; } }
    public double CenterYDistance { get { return mCenterYDistance; } }
    public double OuterLeftDistance { get { return mOuterLeftDistance; } }
    public double OuterTopDistance { get { return mOuterTopDistance; } }
    public double OuterRightDistance { get { return mOuterRightDistance; } }
    public double OuterBottomDistance { get { return mOuterBottomDistance; } }
    public double InnerLeftDistance { get { return mInnerLeftDistance; } }
    public double InnerTopDistance { get { return mInnerTopDistance; } }
    public double InnerRightDistance { get { return mInnerRightDistance; } }
    public double InnerBottomDistance { get { return mInnerBottomDistance; } }
    public IList<double> ExtraDistances { get { return mExtraDistances; } }
    /// <summary>
    /// Both default to true and are recomputed only while the inner margin is shown.
    /// </summary>
    public bool ShowInnerHorizontalMargins { get { return mShowInnerHorizontalMargins; } }
    public bool ShowInnerVerticalMargins { get { return mShowInnerVerticalMargins; } }

    private void clearOuterMarginLines()
    {
      DependencyPropertyDescriptor d = DependencyPropertyDescriptor.FromProperty(DiagramControl.OuterSnaplineMarginProperty, typeof(DiagramControl));
      d.RemoveValueChanged(mNode.VisualElement, visual_OuterMarginChanged);
      NodeLayer layer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
      // Walks backward so that RemoveAt never shifts an unvisited entry into the current index;
      // only the four outer types are removed, and edge, inner and extra lines stay.
      for (int i = mSnaplines.Count - 1; i >= 0; i--)
      {
        switch (mSnaplines[i].SnaplineType)
        {
          case SnaplineType.OuterLeft:
          case SnaplineType.OuterTop:
          case SnaplineType.OuterRight:
          case SnaplineType.OuterBottom:
            layer.Remove(mSnaplines[i]);
            mSnaplines.RemoveAt(i);
            break;
        }
      }
    }

    private void clearInnerMarginLines()
    {
      DependencyPropertyDescriptor d = DependencyPropertyDescriptor.FromProperty(DiagramControl.InnerSnaplineMarginProperty, typeof(DiagramControl));
      d.RemoveValueChanged(mNode.VisualElement, visual_InnerMarginChanged);
      NodeLayer layer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
      // Same backward walk as for outer lines, removing only the four inner types.
      for (int i = mSnaplines.Count - 1; i >= 0; i--)
      {
        switch (mSnaplines[i].SnaplineType)
        {
          case SnaplineType.InnerLeft:
          case SnaplineType.InnerTop:
          case SnaplineType.InnerRight:
          case SnaplineType.InnerBottom:
            layer.Remove(mSnaplines[i]);
            mSnaplines.RemoveAt(i);
            break;
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Margin lines are cleared first, which also detaches their change handlers; the remaining
      // edge and extra lines are then taken off the layer.
      base.Dispose(disposing);
      if (mShowOuterMargin)
      {
        clearOuterMarginLines();
        mShowOuterMargin = false;
      }
      if (mShowInnerMargin)
      {
        clearInnerMarginLines();
        mShowInnerMargin = false;
      }
      NodeLayer layer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
      if (layer != null)
      {
        foreach (Snapline line in mSnaplines)
        {
          layer.Remove(line);
        }
      }
    }

    private void createSnaplineVisuals()
    {
      // Always creates the four edge lines plus one line per shown extra line; margin lines are
      // added later by the Enable setters.
      mSnaplines = new List<Snapline>();

      NodeLayer layer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
      mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.Left));
      mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.Top));
      mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.Right));
      mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.Bottom));

      for (int i = 0; i < mExtraSnaplineInfos.Length; i++)
      {
        // The ExtraSnaplineType is shifted into the SnaplineType range by a fixed base, and the
        // line's index is passed along with it.
        mSnaplines.Add(new Snapline(mDiagram, this, (SnaplineType)(20 + (int)mExtraSnaplineInfos[i].ExtraSnaplineType), i));
      }
      foreach (Snapline line in mSnaplines)
      {
        layer.Add(line);
      }
    }

    protected override void Recalculate()
    {
      // The base runs first because every position below is derived from the inherited edges.
      base.Recalculate();
      if (mShowOuterMargin)
      {
        // Outer lines sit outside the shape: with a left edge of 100 and an outer left margin of
        // 10, OuterLeft is 90.
        mOuterLeft = mLeft - mOuterMarginThickness.Left;
        mOuterTop = mTop - mOuterMarginThickness.Top;
        mOuterRight = mRight + mOuterMarginThickness.Right;
        mOuterBottom = mBottom + mOuterMarginThickness.Bottom;
        OnPropertyChanged("OuterLeft");
        OnPropertyChanged("OuterTop");
        OnPropertyChanged("OuterRight");
        OnPropertyChanged("OuterBottom");
      }

      if (mShowInnerMargin)
      {
        // Inner lines sit inside the shape: with left 100, right 150 and inner margins of 30,
        // InnerLeft is 130 and InnerRight is 120.
        mInnerLeft = mLeft + mInnerMarginThickness.Left;
        mInnerTop = mTop + mInnerMarginThickness.Top;
        mInnerRight = mRight - mInnerMarginThickness.Right;
        mInnerBottom = mBottom - mInnerMarginThickness.Bottom;
        OnPropertyChanged("InnerLeft");
        OnPropertyChanged("InnerTop");
        OnPropertyChanged("InnerRight");
        OnPropertyChanged("InnerBottom");
        // A pair of inner lines is flagged visible while each line still lies within the shape's
        // opposite edge. In the example above, 130 < 150 and 120 > 100 give true, while inner
        // margins of 60 would put InnerLeft at 160 and hide the pair.
        mShowInnerVerticalMargins = mInnerLeft < mRight && mInnerRight > mLeft;
        mShowInnerHorizontalMargins = mInnerTop < mBottom && mInnerBottom > mTop;
        OnPropertyChanged("ShowInnerVerticalMargins");
        OnPropertyChanged("ShowInnerHorizontalMargins");
      }

      if (mExtraSnaplineInfos != null)
      {
        for (int i = 0; i < mExtraSnaplineInfos.Length; i++)
        {
          ExtraSnapline snapInfo = mExtraSnaplineInfos[i];
          // Distance is measured inward from the named edge, and Margin1 and Margin2 trim the
          // line's ends along the other axis. For example, a Bottom line with Distance 20 on a
          // shape whose bottom is 200 and which spans x 0 to 100, with margins 10 and 5, sits at y
          // 180 and runs from x 10 to 95.
          switch (snapInfo.ExtraSnaplineType)
          {
            case ExtraSnaplineType.Top:
              mExtraPositions[i] = mTop + snapInfo.Distance;
              mExtraMargin1Positions[i] = mLeft + snapInfo.Margin1;
              mExtraMargin2Positions[i] = mRight - snapInfo.Margin2;
              break;
            case ExtraSnaplineType.Bottom:
              mExtraPositions[i] = mBottom - snapInfo.Distance;
              mExtraMargin1Positions[i] = mLeft + snapInfo.Margin1;
              mExtraMargin2Positions[i] = mRight - snapInfo.Margin2;
              break;
            case ExtraSnaplineType.Left:
              mExtraPositions[i] = mLeft + snapInfo.Distance;
              mExtraMargin1Positions[i] = mTop + snapInfo.Margin1;
              mExtraMargin2Positions[i] = mBottom - snapInfo.Margin2;
              break;
            case ExtraSnaplineType.Right:
              mExtraPositions[i] = mRight - snapInfo.Distance;
              mExtraMargin1Positions[i] = mTop + snapInfo.Margin1;
              mExtraMargin2Positions[i] = mBottom - snapInfo.Margin2;
              break;

          }
        }
        if (mExtraSnaplineInfos.Length > 0)
        {
          OnPropertyChanged("ExtraPositions");
          OnPropertyChanged("ExtraMargin1Positions");
          OnPropertyChanged("ExtraMargin2Positions");
        }
      }
    }

    /// <summary>
    /// Returns, for each axis, the offset that would move the source onto the nearest usable line
    /// of this target; an axis with no usable line stays at double.MaxValue. A line is checked only
    /// when limits includes the flag for the source edge it uses, and every line, whether checked
    /// or skipped, updates its stored distance.
    /// </summary>
    public Point UpdateSnapOffsets(SnapSourceEntity source, SupportedSnaplines limits)
    {
      Point result = new Point(double.MaxValue, double.MaxValue);
      // Plain edges align like with like. The offset is target minus source, so a source left at
      // 95 and a target left at 100 give +5.
      updateComputedSnapPointAndDistance(getSnapOffsetToLineX(source.Left, mLeft), limits, SupportedSnaplines.Left, "LeftDistance", ref mLeftDistance, ref result);
      updateComputedSnapPointAndDistance(getSnapOffsetToLineX(source.Right, mRight), limits, SupportedSnaplines.Right, "RightDistance", ref mRightDistance, ref result);
      updateComputedSnapPointAndDistance(getSnapOffsetToLineY(source.Top, mTop), limits, SupportedSnaplines.Top, "TopDistance", ref mTopDistance, ref result);
      updateComputedSnapPointAndDistance(getSnapOffsetToLineY(source.Bottom, mBottom), limits, SupportedSnaplines.Bottom, "BottomDistance", ref mBottomDistance, ref result);


      // Outer lines pair opposite edges, so the source sits beside the target with the margin as a
      // gap: the source's left edge goes to OuterRight and its top goes to OuterBottom. The spans
      // on the other axis are passed so that the distance reflects how far apart the shapes are
      // sideways.
      if (mShowOuterMargin)
      {
        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Left, mOuterRight), limits, SupportedSnaplines.Left,
          source.Top, source.Bottom, mTop, mBottom, "OuterRightDistance", ref mOuterRightDistance, ref result);

        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Right, mOuterLeft), limits, SupportedSnaplines.Right,
          source.Top, source.Bottom, mTop, mBottom, "OuterLeftDistance", ref mOuterLeftDistance, ref result);

        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Top, mOuterBottom), limits, SupportedSnaplines.Top,
          source.Left, source.Right, mLeft, mRight, "OuterBottomDistance", ref mOuterBottomDistance, ref result);

        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Bottom, mOuterTop), limits, SupportedSnaplines.Bottom,
          source.Left, source.Right, mLeft, mRight, "OuterTopDistance", ref mOuterTopDistance, ref result);
      }

      // Inner lines pair like edges, so the source ends up inset by the inner margin.
      if (mShowInnerMargin)
      {
        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Left, mInnerLeft), limits, SupportedSnaplines.Left,
          source.Top, source.Bottom, mTop, mBottom, "InnerLeftDistance", ref mInnerLeftDistance, ref result);

        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Right, mInnerRight), limits, SupportedSnaplines.Right,
          source.Top, source.Bottom, mTop, mBottom, "InnerRightDistance", ref mInnerRightDistance, ref result);

        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Top, mInnerTop), limits, SupportedSnaplines.Top,
          source.Left, source.Right, mLeft, mRight, "InnerTopDistance", ref mInnerTopDistance, ref result);

        updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Bottom, mInnerBottom), limits, SupportedSnaplines.Bottom,
          source.Left, source.Right, mLeft, mRight, "InnerBottomDistance", ref mInnerBottomDistance, ref result);
      }

      for (int i = 0; i < mExtraSnaplineInfos.Length; i++)
      {
        switch (mExtraSnaplineInfos[i].ExtraSnaplineType)
        {
          case ExtraSnaplineType.Top:
            // A line at a non-negative distance is met by the source edge of the same name. A
            // negative distance places the line outside the shape, so the opposite source edge is
            // used and the source sits beyond the line. The span along the line is the trimmed
            // range between the margin positions, not the whole shape.
            if (mExtraSnaplineInfos[i].Distance >= 0)
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Top, mExtraPositions[i]), limits,
                SupportedSnaplines.Top, source.Left, source.Right,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            else
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Bottom, mExtraPositions[i]), limits,
                SupportedSnaplines.Bottom, source.Left, source.Right,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            break;
          case ExtraSnaplineType.Bottom:
            if (mExtraSnaplineInfos[i].Distance >= 0)
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Bottom, mExtraPositions[i]), limits,
                 SupportedSnaplines.Bottom, source.Left, source.Right,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            else
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineY(source.Top, mExtraPositions[i]), limits,
                 SupportedSnaplines.Top, source.Left, source.Right,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            break;
          case ExtraSnaplineType.Left:
            if (mExtraSnaplineInfos[i].Distance >= 0)
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Left, mExtraPositions[i]), limits,
                SupportedSnaplines.Left, source.Top, source.Bottom,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            else
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Right, mExtraPositions[i]), limits,
                SupportedSnaplines.Right, source.Top, source.Bottom,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            break;
          case ExtraSnaplineType.Right:
            if (mExtraSnaplineInfos[i].Distance >= 0)
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Right, mExtraPositions[i]), limits,
                SupportedSnaplines.Right, source.Top, source.Bottom,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            else
            {
              updateComputedSnapPointAndDistanceToMargin(getSnapOffsetToLineX(source.Left, mExtraPositions[i]), limits,
                SupportedSnaplines.Left, source.Top, source.Bottom,
                 mExtraMargin1Positions[i], mExtraMargin2Positions[i], null, ref mExtraDistances[i], ref result);
            }
            break;
        }
      }
      // Raised once after the loop, because the extra lines pass no property name and the array
      // was updated in place.
      if (mExtraSnaplineInfos.Length > 0) OnPropertyChanged("ExtraDistances");
      return result;
    }

    /// <summary>
    /// A signed offset tagged with its axis, so getBestSnapPoint knows whether to compare it with
    /// result.X or result.Y.
    /// </summary>
    struct SnapToPoint
    {
      public double Value;
      public bool IsY;
      public SnapToPoint(double value, bool isY)
      {
        this.Value = value;
        this.IsY = isY;
      }
    }

    /// <summary>
    /// Handles lines that cover only part of the target. If the two spans on the other axis
    /// overlap, the offset competes for the snap and the distance is its absolute value. Otherwise
    /// the offset is never offered and the distance is the straight-line gap; for example, a source
    /// spanning 0 to 50, a line spanning 80 to 120 and an offset of 40 give a gap of 30 and a
    /// distance of sqrt(30² + 40²) = 50.
    /// </summary>
    private void updateComputedSnapPointAndDistanceToMargin(SnapToPoint newPoint, SupportedSnaplines limits, SupportedSnaplines neededLimits,
      double xs1, double xs2, double xt1, double xt2, string propertyName, ref double distance, ref Point result)
    {
      if (hasLimits(limits, neededLimits))
      {
        double newDistance;
        if (hasOverlap(xs1, xs2, xt1, xt2))
        {
          if (hasLimits(limits, neededLimits))
          {
            getBestSnapPoint(newPoint, ref result);
          }
          newDistance = Math.Abs(newPoint.Value);
        }
        else
        {
          double dval = newPoint.Value;
          double ddelta;
          if (xs2 < xt1)
          {
            ddelta = xt1 - xs2;
          }
          else if (xs1 > xt2)
          {
            ddelta = xs1 - xt2;
          }
          else
          {
            // Reached when the spans only touch, for example a source ending at 80 and a line
            // starting at 80, so the distance is just the offset.
            ddelta = 0;
          }
          newDistance = Math.Sqrt(ddelta * ddelta + dval * dval);
        }
        distance = newDistance;
        if (!String.IsNullOrEmpty(propertyName)) OnPropertyChanged(propertyName);
      }
      else
      {
        // A line that the caller's limits exclude gets double.MaxValue, so it never counts as
        // near.
        distance = double.MaxValue;
        if (!String.IsNullOrEmpty(propertyName)) OnPropertyChanged(propertyName);
      }
    }

    /// <summary>
    /// Used for full-edge lines: the offset always competes for the snap, with no overlap test.
    /// </summary>
    private void updateComputedSnapPointAndDistance(SnapToPoint newPoint, SupportedSnaplines limits, SupportedSnaplines neededLimits, string propertyName, ref double distance, ref Point result)
    {
      if (hasLimits(limits, neededLimits))
      {
        getBestSnapPoint(newPoint, ref result);
        distance = Math.Abs(newPoint.Value);
        OnPropertyChanged(propertyName);
      }
      else
      {
        distance = double.MaxValue;
        OnPropertyChanged(propertyName);
      }
    }

    private bool hasLimits(SupportedSnaplines limits, SupportedSnaplines neededLimits)
    {
      // True only when every flag in neededLimits is also present in limits.
      return ((limits & neededLimits) == neededLimits);
    }

    /// <summary>
    /// Keeps the candidate with the smaller absolute offset on the matching axis. Because result
    /// starts at double.MaxValue, the first candidate always wins. On a tie the earlier candidate
    /// stays, so left beats right and top beats bottom.
    /// </summary>
    private void getBestSnapPoint(SnapToPoint newPoint, ref Point result)
    {
      if (newPoint.IsY)
      {
        if (Math.Abs(newPoint.Value) < Math.Abs(result.Y))
          result = new Point(result.X, newPoint.Value);
        return;
      }
      if (Math.Abs(newPoint.Value) < Math.Abs(result.X))
        result = new Point(newPoint.Value, result.Y);
    }

    private bool hasOverlap(double sourceLeft, double sourceRight, double targetLeft, double targetRight)
    {
      // The comparisons are strict, so spans that only touch at one point do not count as
      // overlapping.
      return sourceLeft < targetRight && sourceRight > targetLeft;
    }


    private SnapToPoint getSnapOffsetToLineX(double source, double target)
    {
      double dx = target - source;
      return new SnapToPoint(dx, false);
    }

    private SnapToPoint getSnapOffsetToLineY(double source, double target)
    {
      double dy = target - source;
      return new SnapToPoint(dy, true);
    }

    private void visual_OuterMarginChanged(Object sender, EventArgs e)
    {
      // Only the stored thickness changes here; the line positions pick it up on the next
      // Recalculate.
      mOuterMarginThickness = DiagramControl.GetOuterSnaplineMargin(mNode.VisualElement);
    }

    private void visual_InnerMarginChanged(Object sender, EventArgs e)
    {
      mInnerMarginThickness = DiagramControl.GetInnerSnaplineMargin(mNode.VisualElement);
    }
  }
}
