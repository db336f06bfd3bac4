/*
 * Animates a switch between two diagram views by laying two bitmap snapshots over this canvas. The
 * earlier rendering of Target shrinks toward its centre and fades out. The new rendering starts at
 * the bounds of another element and grows into Target's bounds while it fades in. Callers must
 * call Prepare while Target still shows the old view, change the view, and then call
 * ShowTransition with the element the new view comes from. During the 500 ms storyboard Target is
 * hidden, so only the snapshots are seen. Stop runs on completion or when Target changes; it hides
 * the snapshots and shows Target again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace Ralbevio.LannoRex.Sketch.UI
{
	class DiagramTransitioner : Canvas
	{
		/// <summary>
		/// Storyboard from the last ShowTransition call; Stop does its reset only once one has been
		/// created.
		/// </summary>
		private Storyboard mStoryboard = null;
		/// <summary>
		/// Snapshot of Target taken by Prepare. ShowTransition does nothing while it is null, and
		/// later calls reuse it until Prepare runs again.
		/// </summary>
		private BitmapSource mPreparedImage = null;
		/// <summary>
		/// Overlay for the old view; with Stretch set to Fill its bitmap scales with the animated
		/// Width and Height.
		/// </summary>
		private System.Windows.Controls.Image mShrinkImage = null;
		private System.Windows.Controls.Image mGrowImage = null;

		/// <summary>
		/// Setting Target ends any running transition through OnTargetChanged.
		/// </summary>
		public static DependencyProperty TargetProperty = DependencyProperty.Register(
		    "Target",
		    typeof(FrameworkElement),
		    typeof(DiagramTransitioner),
		    new FrameworkPropertyMetadata(null, OnTargetChanged));

		private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((DiagramTransitioner)d).Stop();
		}

		public DiagramTransitioner()
		{
			mShrinkImage = new System.Windows.Controls.Image();
			mGrowImage = new System.Windows.Controls.Image();

			mShrinkImage.Stretch = Stretch.Fill;
			mGrowImage.Stretch = Stretch.Fill;

			mShrinkImage.Visibility = Visibility.Hidden;
			mGrowImage.Visibility = Visibility.Hidden;

			// The overlays ignore hit testing so they never take clicks meant for the diagram
			// underneath.
			mGrowImage.IsHitTestVisible = false;
			mShrinkImage.IsHitTestVisible = false;

			// The grow image is added second, so it draws above the shrinking one.
			Children.Add(mShrinkImage);
			Children.Add(mGrowImage);
		}

		public FrameworkElement Target
		{
			get { return (FrameworkElement)GetValue(TargetProperty); }
			set { SetValue(TargetProperty, value); }
		}

		/// <summary>
		/// True from the moment ShowTransition assigns the grow snapshot until Stop clears it.
		/// </summary>
		public bool IsTransitioning
		{
			get { return mGrowImage.Source != null; }
		}

		public void Prepare()
		{
			//
			// Prepare the grow image. This must be done before we actually transition because the diagram
			// will have changed to its new view and becomes distorted.
			//
			mPreparedImage = getRenderedTargetImage();
		}

		/// <summary>
		/// Renders Target into a bitmap at the screen's DPI, or returns null when there is no
		/// Target.
		/// </summary>
		private BitmapSource getRenderedTargetImage()
		{
			if (Target == null) return null;
			//
			// Get image of target.
			//

			double dpiX = 96;
			double dpiY = 96;

			// The DPI stays 96 while this canvas has no presentation source; otherwise the device
			// transform scales it, so a scale of 1.25 gives 120 DPI.
			PresentationSource presentation = PresentationSource.FromVisual(this);
			if (presentation != null)
			{
				CompositionTarget ct = presentation.CompositionTarget;
				if (ct != null)
				{
					Matrix m = ct.TransformToDevice;
					dpiX = m.M11 * 96;
					dpiY = m.M22 * 96;
				}
			}

			// Forces layout so that ActualWidth and ActualHeight describe the current view, which
			// matters right after the diagram has switched.
			Target.UpdateLayout();
			// Sizes are rounded up to whole units, so 200.3 by 150.0 becomes 201 by 150.
			Size rounded = new Size((int)Math.Ceiling(Target.ActualWidth), (int)Math.Ceiling(Target.ActualHeight));
			RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Ceiling(rounded.Width * dpiX / 96), (int)Math.Ceiling(rounded.Height * dpiY / 96), dpiX, dpiY, PixelFormats.Pbgra32);
			DrawingVisual dv = new DrawingVisual();
			// Painting Target through a VisualBrush into a rectangle at the origin fills the
			// bitmap with Target wherever it sits in its parent.
			using (DrawingContext dc = dv.RenderOpen())
			{
				VisualBrush br = new VisualBrush(Target);
				dc.DrawRectangle(br, null, new Rect(new Point(0, 0), new Size(rounded.Width, rounded.Height)));
			}
			bmp.Render(dv);

			return bmp;
		}

		public void ShowTransition(FrameworkElement from)
		{
			// Resets any earlier transition first; nothing more happens unless Prepare has run and
			// both Target and from are set.
			Stop();

			if (mPreparedImage != null)
			{
				if (Target != null)
				{
					if (from != null)
					{
						//
						// Create storyboard
						//
						mStoryboard = createStoryboard(from);

						//
						// Start transition
						//

						mStoryboard.Completed += mStoryboard_Completed;
						// The shrink image is the prepared old view, while the grow image is
						// rendered now, after the view has changed.
						mShrinkImage.Source = mPreparedImage;
						mGrowImage.Source = getRenderedTargetImage();

						mShrinkImage.Visibility = Visibility.Visible;
						mGrowImage.Visibility = Visibility.Visible;

						// Target is hidden so only the overlays are seen; Stop makes it visible
						// again when the storyboard completes.
						Target.Visibility = Visibility.Hidden;

						mStoryboard.Begin();
					}
				}
			}
		}

		/// <summary>
		/// Hides the overlays and drops their bitmaps, so IsTransitioning turns false, then shows
		/// Target again. Detaching Completed keeps this storyboard from calling back later.
		/// </summary>
		public void Stop()
		{
			if (mStoryboard != null)
			{
				mStoryboard.Completed -= mStoryboard_Completed;
				mShrinkImage.Source = null;
				mGrowImage.Source = null;

				mShrinkImage.Visibility = Visibility.Hidden;
				mGrowImage.Visibility = Visibility.Hidden;

				if (Target != null)
					Target.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Ends the transition once every animation has finished.
		/// </summary>
		private void mStoryboard_Completed(object sender, EventArgs e)
		{
			Stop();
		}

		/// <summary>
		/// Builds ten 500 ms animations in this canvas's coordinates. TransformToVisual requires
		/// Target and from to share a visual tree with this canvas.
		/// </summary>
		private Storyboard createStoryboard(FrameworkElement from)
		{
			GeneralTransform gtLocal = Target.TransformToVisual(this);
			GeneralTransform gtOther = from.TransformToVisual(this);

			Storyboard sb = new Storyboard();

			IEasingFunction decel = new CircleEase() { EasingMode = EasingMode.EaseOut };
			IEasingFunction accel = new CircleEase() { EasingMode = EasingMode.EaseOut };
			TimeSpan shrinkDuration = new TimeSpan(0, 0, 0, 0, 500);
			TimeSpan growDuration = new TimeSpan(0, 0, 0, 0, 500);


			//
			// Put the images in the correct places
			//
			{
				// Places the shrink image exactly over Target; a Target at (10,20) sized 400 by
				// 300 gives left 10, top 20, width 400 and height 300.
				Point topLeft = gtLocal.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(Target.ActualWidth / 2, Target.ActualHeight / 2));
				Point bottomRight = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = middle;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				Canvas.SetLeft(mShrinkImage, topLeft.X);
				Canvas.SetTop(mShrinkImage, topLeft.Y);
				mShrinkImage.Width = startWidth;
				mShrinkImage.Height = startHeight;
			}
			{
				// Places the grow image over from; here middle holds Target's top-left corner,
				// which is where the grow animation ends.
				Point topLeft = gtOther.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(0, 0));
				Point bottomRight = gtOther.Transform(new Point(from.ActualWidth, from.ActualHeight));
				Point end = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = end;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				Canvas.SetLeft(mGrowImage, topLeft.X);
				Canvas.SetTop(mGrowImage, topLeft.Y);
				mGrowImage.Width = startWidth;
				mGrowImage.Height = startHeight;

			}


			//
			// Add animations
			//

			#region //shrink

			{ //left
				// The shrink image moves from Target's top-left to its centre. Its width and
				// height fall to zero because start and finish are the same point. With Target at
				// (10,20) sized 400 by 300, it ends at (210,170) with size 0 by 0.
				Point topLeft = gtLocal.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(Target.ActualWidth / 2, Target.ActualHeight / 2));
				Point bottomRight = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = middle;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = topLeft.X,
					To = middle.X,
					EasingFunction = decel,
					Duration = shrinkDuration,
				};
				Storyboard.SetTarget(anim, mShrinkImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("(Canvas.Left)"));
				sb.Children.Add(anim);
			}
			{ //top
				Point topLeft = gtLocal.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(Target.ActualWidth / 2, Target.ActualHeight / 2));
				Point bottomRight = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = middle;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = topLeft.Y,
					To = middle.Y,
					EasingFunction = decel,
					Duration = shrinkDuration
				};
				Storyboard.SetTarget(anim, mShrinkImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("(Canvas.Top)"));
				sb.Children.Add(anim);
			}
			{ //width
				Point topLeft = gtLocal.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(Target.ActualWidth / 2, Target.ActualHeight / 2));
				Point bottomRight = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = middle;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = startWidth,
					To = finishWidth,
					EasingFunction = decel,
					Duration = shrinkDuration
				};
				Storyboard.SetTarget(anim, mShrinkImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("Width"));
				sb.Children.Add(anim);
			}
			{ //height
				Point topLeft = gtLocal.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(Target.ActualWidth / 2, Target.ActualHeight / 2));
				Point bottomRight = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = middle;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = startHeight,
					To = finishHeight,
					EasingFunction = decel,
					Duration = shrinkDuration
				};
				Storyboard.SetTarget(anim, mShrinkImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("Height"));
				sb.Children.Add(anim);
			}
			{ //opacity
				// Opacity eases in, so the old view stays visible early and fades fastest near the
				// end.
				DoubleAnimation anim = new DoubleAnimation()
				{
					From = 1,
					To = 0,
					EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseIn },
					Duration = shrinkDuration
				};
				Storyboard.SetTarget(anim, mShrinkImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("Opacity"));
				sb.Children.Add(anim);
			}

			#endregion
			#region //grow

			{ //left
				// The grow image moves from from's top-left to Target's top-left and scales from
				// from's size to Target's size. A from at (50,60) sized 100 by 80 grows to (10,20)
				// sized 400 by 300.
				Point topLeft = gtOther.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(0, 0));
				Point bottomRight = gtOther.Transform(new Point(from.ActualWidth, from.ActualHeight));
				Point end = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = end;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = topLeft.X,
					To = middle.X,
					EasingFunction = accel,
					Duration = growDuration
				};
				Storyboard.SetTarget(anim, mGrowImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("(Canvas.Left)"));
				sb.Children.Add(anim);
			}
			{ //top
				Point topLeft = gtOther.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(0, 0));
				Point bottomRight = gtOther.Transform(new Point(from.ActualWidth, from.ActualHeight));
				Point end = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = end;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;
				DoubleAnimation anim = new DoubleAnimation()
				{
					From = topLeft.Y,
					To = middle.Y,
					EasingFunction = accel,
					Duration = growDuration
				};
				Storyboard.SetTarget(anim, mGrowImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("(Canvas.Top)"));
				sb.Children.Add(anim);
			}
			{ //width
				Point topLeft = gtOther.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(0, 0));
				Point bottomRight = gtOther.Transform(new Point(from.ActualWidth, from.ActualHeight));
				Point end = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = end;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = startWidth,
					To = finishWidth,
					EasingFunction = accel,
					Duration = growDuration
				};
				Storyboard.SetTarget(anim, mGrowImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("Width"));
				sb.Children.Add(anim);
			}
			{ //height
				Point topLeft = gtOther.Transform(new Point(0, 0));
				Point middle = gtLocal.Transform(new Point(0, 0));
				Point bottomRight = gtOther.Transform(new Point(from.ActualWidth, from.ActualHeight));
				Point end = gtLocal.Transform(new Point(Target.ActualWidth, Target.ActualHeight));

				Point start = middle;
				Point finish = end;

				double startWidth = bottomRight.X - topLeft.X;
				double startHeight = bottomRight.Y - topLeft.Y;
				double finishWidth = finish.X - start.X;
				double finishHeight = finish.Y - start.Y;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = startHeight,
					To = finishHeight,
					EasingFunction = accel,
					Duration = growDuration
				};
				Storyboard.SetTarget(anim, mGrowImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("Height"));
				sb.Children.Add(anim);
			}
			{ //opacity
				// Opacity eases out, so the new view appears quickly and then settles at full
				// opacity.
				DoubleAnimation anim = new DoubleAnimation()
				{
					From = 0,
					To = 1,
					EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut },
					Duration = growDuration
				};
				Storyboard.SetTarget(anim, mGrowImage);
				Storyboard.SetTargetProperty(anim, new PropertyPath("Opacity"));
				sb.Children.Add(anim);
			}
			#endregion

			// All children start together on Begin, and Completed fires after the longest one
			// ends.
			return sb;
		}
	}
}
