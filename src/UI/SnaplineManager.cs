/*
 * Coordinates one drag or resize session of snap guides on a diagram. StartSnaplines collects the
 * eligible target nodes and wraps the moving nodes as a source. UpdateAndGetSnapOffset is then
 * called repeatedly with the current offsets and returns the correction to apply, and
 * StopSnaplines releases everything. The target list also serves as the session flag, so Start
 * must come before any update and Stop must run before a new session can begin. When all moving
 * items share one parent group, guides are narrowed to that group and can be re-narrowed to a new
 * parent during the drag.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Northwoods.GoXam;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.Editors;
using ActiproSoftware.Windows.Controls.Ribbon;

using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	class SnaplineManager
	{
		private List<SnapTargetEntity> mSnapTargets;
		private SnapSourceEntity mSourceEntity;
		private DiagramControl mDiagram;
		/// <summary>
		/// True only when every moving item had the same parent group at start; it gates the
		/// per-update re-filtering of target margin lines.
		/// </summary>
		private bool mFilterTargetLinesByRelationships;

		public bool IsSnapping
		{
			get { return (mSnapTargets != null); }
		}

		public bool CanSnap(DiagramControl diagram)
		{
			return (diagram != null) && (diagram.DiagramInfo.SnapMode == DiagramSnapMode.Snaplines);
		}

		public bool StartSnaplines(DiagramControl diagram, IList<Node> sourceNodes, Func<Node, bool> targetValidator)
		{
			// Don't resume snapping if already snapping.
			if (mSnapTargets == null)
			{
				mDiagram = diagram;
				var snapTargets = new List<SnapTargetEntity>();

				// -1 means no group seen yet and the first DiagramItem sets it: parents 7,7 leave
				// it 7 with the flag true, while 7,9 clear the flag and stop the scan.
				long parentGroupId = -1;
				bool allItemsAreInSameGroup = false;

				foreach (Node node in sourceNodes)
				{
					DiagramItem item = node.Data as DiagramItem;
					if (item != null)
					{
						if (item.ParentGroupId != parentGroupId)
						{
							if (parentGroupId == -1)
							{
								parentGroupId = item.ParentGroupId;
								allItemsAreInSameGroup = true;
							}
							else
							{
								allItemsAreInSameGroup = false;
								break;
							}
						}
					}
				}

				bool isInSameGroup;
				bool isSelf;
				foreach (Node target in mDiagram.Nodes)
				{
					if ((target.VisualElement != null) && DiagramControl.GetSupportsSnaplines(target.VisualElement) && targetValidator(target))
					{
						isInSameGroup = true;
						isSelf = true;
						if (allItemsAreInSameGroup)
						{
							DiagramItem targetItem = target.Data as DiagramItem;
							if (targetItem != null)
							{
								isInSameGroup = (targetItem.ParentGroupId == parentGroupId);
								// isSelf marks the target that is itself the shared parent group,
								// so its inner margins can act as guides.
								isSelf = (targetItem.Id == parentGroupId);
							}
						}

						snapTargets.Add(new SnapTargetEntity(target, diagram, isInSameGroup, isSelf));
					}
				}

				// A session begins only if at least one target qualifies; otherwise nothing is
				// stored and false is returned.
				if (snapTargets != null && (snapTargets.Count > 0))
				{
					this.mSnapTargets = snapTargets;
					this.mSourceEntity = new SnapSourceEntity(mDiagram, sourceNodes);
					this.mFilterTargetLinesByRelationships = allItemsAreInSameGroup;

					return true;
				}
			}
			return false;
		}

		public Point UpdateAndGetSnapOffset(Point locationOffset, Point sizeOffset, SupportedSnaplines limits, bool updateParent, DiagramItem newParent)
		{
			if ((this.mSnapTargets != null) && (mSourceEntity != null))
			{
				long newParentId;
				if (newParent != null)
				{
					newParentId = newParent.Id;
				}
				else
				{
					// With no new parent, id 0 is compared, so targets whose ParentGroupId is 0
					// count as the same group.
					newParentId = 0;
				}
				Point snapOffset = new Point(Double.MaxValue, Double.MaxValue);

				mSourceEntity.UpdateOffsets(locationOffset, sizeOffset);

				bool isInSameGroup;
				bool isSelf;
				DiagramItem targetItem;
				Point test;
				// Each axis independently keeps the offset of smallest magnitude across all
				// targets.
				foreach (var target in mSnapTargets)
				{
					if (updateParent && mFilterTargetLinesByRelationships)
					{
						isInSameGroup = true;
						isSelf = true;
						targetItem = target.Node.Data as DiagramItem;
						if (targetItem != null)
						{
							isInSameGroup = (targetItem.ParentGroupId == newParentId);
							isSelf = (targetItem.Id == newParentId);
						}
						target.EnableOuterMarginLines = isInSameGroup;
						target.EnableInnerMarginLines = isSelf;
					}

					test = target.UpdateSnapOffsets(mSourceEntity, limits);
					if (Math.Abs(test.X) < Math.Abs(snapOffset.X))
					{
						snapOffset.X = test.X;
					}
					if (Math.Abs(test.Y) < Math.Abs(snapOffset.Y))
					{
						snapOffset.Y = test.Y;
					}
				}

				// The threshold is 5 screen pixels converted to diagram units: at scale 2 it is
				// 2.5, so a best X offset of 3 becomes 0 and that axis does not snap.
				if (Math.Abs(snapOffset.X) > 5 / mDiagram.Panel.Scale)
				{
					snapOffset.X = 0;
				}
				if (Math.Abs(snapOffset.Y) > 5 / mDiagram.Panel.Scale)
				{
					snapOffset.Y = 0;
				}

				// Offsets and target lines are still updated while suppressed; only the returned
				// correction becomes zero.
				if (!mDiagram.IsSuppressingSnaplines)
				{
					return snapOffset;
				}
			}
			return new Point(0, 0);
		}

		public void ResetOffset()
		{
			if (mSourceEntity != null)
			{
				mSourceEntity.UpdateOffsets(new Point(0, 0), new Point(0, 0));
			}
		}

		public void StopSnaplines()
		{
			if (this.mSnapTargets != null)
			{
				foreach (var target in this.mSnapTargets)
				{
					target.Dispose();
				}
				// Clearing the list ends IsSnapping and lets StartSnaplines run again.
				this.mSnapTargets = null;
			}

			if (mSourceEntity != null)
			{
				mSourceEntity.Dispose();
				mSourceEntity = null;
			}
		}
	}
}
