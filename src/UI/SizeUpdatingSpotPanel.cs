/*
 * Keeps a diagram item's stored Width and Height in step with the panel's rendered size whenever
 * the user is not in control of that size. The constructor binds the panel's own ActualWidth and
 * ActualHeight, and the data's AutoSize, to private dependency properties, so their change
 * callbacks fire. While an item is user-sizable and not auto-sized, the callbacks only remember
 * the last size. When AutoSize turns off, that remembered size is written back to the item. Every
 * AutoSize change refreshes the resize adornment later on the dispatcher.
 */
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Northwoods.GoXam;
using static Northwoods.GoXam.PartManager;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A standard <see cref="Northwoods.GoXam.SpotPanel"/>, but also updates bound <see cref="DiagramItem"/>s whenever the panel's size changes.
	/// </summary>
	/// <remarks>The root of the node templates of items that can auto-size (<see cref="IAutoSizeItem"/>).</remarks>
	internal class SizeUpdatingSpotPanel : SpotPanel
	{
		#region constructors
		public SizeUpdatingSpotPanel()
		{
			// Binding to its own layout size turns each size change into a call to the callbacks
			// below.
			this.SetBinding(WatchedActualWidthProperty, new System.Windows.Data.Binding("ActualWidth") { Source = this });
			this.SetBinding(WatchedActualHeightProperty, new System.Windows.Data.Binding("ActualHeight") { Source = this });
			// The path runs through the DataContext, a PartBinding, to the data's AutoSize value.
			this.SetBinding(IsAutoSizedProperty, new System.Windows.Data.Binding("DataContext.Data.AutoSize") { Source = this });
		}
		#endregion
		#region member variables
		// these help us avoid getting triggered by layout changes, which always occur on initial node creation, even if the object has no size
		private double mKnownWidth = double.NaN;
		private double mKnownHeight = double.NaN;
		#endregion
		#region private static methods
		// updates the bound data's Width whenever this panel's width changes
		private static void OnWatchedActualWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var width = (double)e.NewValue;
			var bind = d.GetValue(FrameworkElement.DataContextProperty) as PartBinding;
			if (bind != null)
			{
				var item = bind.Data as DiagramItem;
				IAutoSizeItem autoSizable = item as IAutoSizeItem;
				if (item != null)
				{
					// Example: with AllowHorizontalSizing false and a layout width of 80,
					// item.Width becomes 80 and mKnownWidth stays unchanged. With a user-sizable
					// item that is not auto-sized, only mKnownWidth becomes 80.
					if (!item.AllowHorizontalSizing || ((autoSizable != null) && autoSizable.AutoSize))
					{
						item.Width = width;
						return;
					}
				}
				((SizeUpdatingSpotPanel)d).mKnownWidth = width;
			}
		}
		// updates the bound data's Height whenever this panel's height changes
		private static void OnWatchedActualHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var height = (double)e.NewValue;
			var bind = d.GetValue(FrameworkElement.DataContextProperty) as PartBinding;
			if (bind != null)
			{
				var item = bind.Data as DiagramItem;
				IAutoSizeItem autoSizable = item as IAutoSizeItem;
				if (item != null)
				{
					if (!item.AllowVerticalSizing || (autoSizable != null && autoSizable.AutoSize))
					{
						item.Height = height;
						return;
					}
				}
				((SizeUpdatingSpotPanel)d).mKnownHeight = height;
			}
		}
		private static void OnIsAutoSizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// False means AutoSize has just been switched off.
			bool movedOffAutoSizing = !(bool)e.NewValue;
			var panel = (SizeUpdatingSpotPanel)d;
			var bind = d.GetValue(FrameworkElement.DataContextProperty) as PartBinding;
			if (bind != null)
			{
				var item = bind.Data as DiagramItem;
				IAutoSizeItem autoSizable = item as IAutoSizeItem;

				// Both remembered sizes are needed; NaN means no manual size has been seen yet.
				if (movedOffAutoSizing && item != null && autoSizable != null && !double.IsNaN(panel.mKnownWidth) && !double.IsNaN(panel.mKnownHeight))
				{
					item.Width = panel.mKnownWidth;
					item.Height = panel.mKnownHeight;
				}
				if (item != null)
				{
					// automatic bounds have changed, either thanks to moving on or off automatic control,
					//  so there is a need to update automatic handle locations
					d.Dispatcher.BeginInvoke(new System.Action<Part>(updateAdornments), bind.Part);
				}
			}
		}
		/// <summary>
		/// Parts that are no longer in a diagram are skipped.
		/// </summary>
		private static void updateAdornments(Part part)
		{
			if (part == null ||
				part.Diagram == null)
				return;

			// once removed, UpdateAdornments isn't pulled in from nothing, need to clear existing, too
			part.SetAdornment("Resize", null);
			((Northwoods.GoXam.Tool.DiagramTool)part.Diagram.ResizingTool).UpdateAdornments(part);
		}
		#endregion

		#region dependency properties
		private static DependencyProperty WatchedActualWidthProperty =
			DependencyProperty.Register("WatchedActualWidth",
				typeof(double),
				typeof(SizeUpdatingSpotPanel),
				new FrameworkPropertyMetadata(new PropertyChangedCallback(OnWatchedActualWidthChanged)));
		private static DependencyProperty WatchedActualHeightProperty =
			DependencyProperty.Register("WatchedActualHeight",
				typeof(double),
				typeof(SizeUpdatingSpotPanel),
				new FrameworkPropertyMetadata(new PropertyChangedCallback(OnWatchedActualHeightChanged)));
		private static DependencyProperty IsAutoSizedProperty =
			DependencyProperty.Register("IsAutoSized",
				typeof(bool),
				typeof(SizeUpdatingSpotPanel),
				new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsAutoSizedChanged)));
		#endregion
	}
}
