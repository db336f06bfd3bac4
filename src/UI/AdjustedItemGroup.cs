/*
 * Keeps one rectangle that bounds one or more diagram items after each is rotated by its Angle, so
 * a selection or adornment can follow them. The constructor copies the items and their Thickness
 * offsets, listens for changes to each item's Location, Width, Height and Angle, and computes the
 * rectangle once. Every later change arrives in ReceiveWeakEvent and recomputes it. Stop detaches
 * those listeners.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using System.ComponentModel;
using Northwoods.GoXam;
using Microsoft.Win32;

namespace Ralbevio.LannoRex.Sketch.UI {
	/// <summary>
	/// This is used to track a single item or multiple items for selection and adorning.
	/// Provides a dynamically updating location and size.
	/// </summary>
	internal partial class AdjustedItemGroup : NotifyPropertyChanged, IWeakEventListener {
		public AdjustedItemGroup(DiagramItem item) : this(item, new Thickness()) {
		}

		/// <summary>
		/// Tracks one item, widened by <paramref name="offset"/>.
		/// </summary>
		public AdjustedItemGroup(DiagramItem item, Thickness offset) : this(new DiagramItem[] { item }, new Thickness[] { offset }) {
		}

		public AdjustedItemGroup(IList<DiagramItem> items) : this(items, null) {
		}

		public AdjustedItemGroup(IList<DiagramItem> items, IList<Thickness> offsets) {
			if (items == null || items.Count == 0) {
				throw new ArgumentException("At least one item must be provided.", "items");
			}
			if (offsets != null && offsets.Count != items.Count) {
				throw new ArgumentException("Offsets must be either omitted or have the same number of elements as items.", "offsets");
			}
			mInnerItems = new DiagramItem[items.Count];
			mItemOffsets = new Thickness[items.Count];
			for (int i = 0; i < mInnerItems.Length; i++) {
				if (items[i] == null) {
					throw new ArgumentNullException("items");
				}
				mInnerItems[i] = items[i];
				// The event manager holds this listener weakly, so the items' events do not keep
				// the group alive; Stop removes the same four subscriptions.
				PropertyChangedEventManager.AddListener(mInnerItems[i], this, "Location");
				PropertyChangedEventManager.AddListener(mInnerItems[i], this, "Width");
				PropertyChangedEventManager.AddListener(mInnerItems[i], this, "Height");
				PropertyChangedEventManager.AddListener(mInnerItems[i], this, "Angle");
				if (offsets != null) {
					mItemOffsets[i] = offsets[i];
				}
			}
			computeDimensions();
		}

		public Point Location {
			get { return mRect.Location; }
		}

		public double Width {
			get { return mRect.Width; }
		}

		public double Height {
			get { return mRect.Height; }
		}

		/// <summary>
		/// Call this to alter how this AdjustedItemGroup determines its size and location.
		/// </summary>
		/// <param name="locationOffset">Always applied.</param>
		/// <param name="sizeOffset">Applied if there is only one item. Ignored for AdjustedItemGroups
		/// that combine multiple items into a single rectangle.</param>
		public void UpdateOffsets(Point locationOffset, Point sizeOffset) {
			mLocationOffset = locationOffset;
			mSizeOffset = sizeOffset;
			computeDimensions();
		}

		private void computeDimensions() {
			Rect rect;
			// Only a single item gets mSizeOffset; with several items the size offset is dropped
			// and the union of their rotated bounds is used.
			if (mInnerItems.Length == 1) {
				rect = getAngleAdjustedRect(mInnerItems[0], mItemOffsets[0], mSizeOffset);
			} else {
				// The extremes start at opposite ends of the double range, so the first rectangle
				// always replaces them; rects (0,0,10,10) and (5,-5,10,10) give (0,-5,15,15).
				double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
				for (int i = 0; i < mInnerItems.Length; i++) {
					Rect r = getAngleAdjustedRect(mInnerItems[i], mItemOffsets[i], new Point());
					if (r.Left < minX) {
						minX = r.Left;
					}
					if (r.Right > maxX) {
						maxX = r.Right;
					}
					if (r.Top < minY) {
						minY = r.Top;
					}
					if (r.Bottom > maxY) {
						maxY = r.Bottom;
					}
				}
				rect = new Rect(minX, minY, maxX - minX, maxY - minY);
			}
			rect.X += mLocationOffset.X;
			rect.Y += mLocationOffset.Y;
			// Comparing first stops a recompute that yields the same box, such as an Angle change
			// from 0 to 180, from raising notifications.
			if (rect != mRect) {
				mRect = rect;
				OnPropertyChanged("Location");
				OnPropertyChanged("Width");
				OnPropertyChanged("Height");
			}
		}

		private Rect getAngleAdjustedRect(DiagramItem item, Thickness offset, Point sizeOffset) {
			// The item's Angle is negated and brought into 0 to 360: Angle 30 gives 330, Angle -30
			// gives 390 then 30, Angle 400 gives -40 then 320.
			double angle = 360 - item.Angle;
			if (angle < 0) {
				angle = 360 - (-angle % 360);
			} else {
				angle = angle  % 360;
			}
			double actX = item.Location.X + offset.Left;
			double actY = item.Location.Y + offset.Top;
			// Left and Top move the left and top edges inward, Right and Bottom push the far edges
			// out, and negative sizes clamp to zero; width 100 with Left 2 and Right 3 gives 101.
			double actWidth = item.Width - offset.Left + offset.Right + sizeOffset.X;
			if (actWidth < 0) {
				actWidth = 0;
			}
			double actHeight = item.Height - offset.Top + offset.Bottom + sizeOffset.Y;
			if (actHeight < 0) {
				actHeight = 0;
			}
			if (angle == 0 || angle == 180) {
				return new Rect(actX, actY, actWidth, actHeight);
			}
			double halfWidth = actWidth / 2;
			double halfHeight = actHeight / 2;
			Point center = new Point(actX + halfWidth, actY + halfHeight);
			// A quarter turn swaps width and height about the center: a 100 by 40 item at (0,0)
			// has center (50,20) and becomes (30,-30,40,100).
			if (angle == 90 || angle == 270) {
				return new Rect(center.X - halfHeight, center.Y - halfWidth, actHeight, actWidth);
			}

			// regAngle is the direction in degrees from the center to the top-right corner; adding
			// and subtracting the rotation gives two rotated corners, with Y subtracted because
			// screen Y grows downward.
			double regAngle = Math.Atan2(halfHeight, halfWidth) / Math.PI * 180;
			double a = (regAngle + angle) % 360;
			double rad = a / 180 * Math.PI;
			double diagonal = Math.Sqrt(halfWidth * halfWidth + halfHeight * halfHeight);
			Point minP1 = new Point(center.X + Math.Cos(rad) * diagonal, center.Y - Math.Sin(rad) * diagonal);
			a = -regAngle + angle;
			if (a < 0) {
				a = 360 - (-a % 360);
			} else {
				a = a % 360;
			}
			rad = a / 180 * Math.PI;
			Point minP2 = new Point(center.X + Math.Cos(rad) * diagonal, center.Y - Math.Sin(rad) * diagonal);

			double x, y, x2, y2;
			// The other two corners are these reflected through the center, written as actX + actX
			// + actWidth - p.X; each quadrant picks which corner supplies each edge.
			if (angle <= 180) {
				if (angle <= 90) {
					x = actX + actX + actWidth - minP2.X;
					y = minP1.Y;
					x2 = minP2.X;
					y2 = actY + actHeight + actY - minP1.Y;
				} else {
					x = minP1.X;
					y = minP2.Y;
					x2 = actX + actWidth + actX - minP1.X;
					y2 = actY + actHeight + actY - minP2.Y;
				}
			} else if (angle <= 270) {
				x = minP2.X;
				y = actY + actY + actHeight - minP1.Y;
				x2 = actX + actWidth + actX - minP2.X;
				y2 = minP1.Y;
			} else {
				x = actX + actX + actWidth - minP1.X;
				y = actY + actY + actHeight - minP2.Y;
				x2 = minP1.X;
				y2 = minP2.Y;
			}
			return new Rect(x, y, x2 - x, y2 - y);
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) {
			if (managerType == typeof(PropertyChangedEventManager)) {
				computeDimensions();
				return true;
			}
			return false;
		}

		public void Stop() {
			for (int i = 0; i < mInnerItems.Length; i++) {
				PropertyChangedEventManager.RemoveListener(mInnerItems[i], this, "Location");
				PropertyChangedEventManager.RemoveListener(mInnerItems[i], this, "Width");
				PropertyChangedEventManager.RemoveListener(mInnerItems[i], this, "Height");
				PropertyChangedEventManager.RemoveListener(mInnerItems[i], this, "Angle");
			}
		}

		private DiagramItem[] mInnerItems;
		private Thickness[] mItemOffsets;
		private Rect mRect;
		private Point mLocationOffset;
		private Point mSizeOffset;
	}
}
