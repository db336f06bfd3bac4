/*
 * Shows progress while the image library initializes, then opens the main DiagramWindow and hides
 * itself. The splash may run on a different dispatcher from the main one, so each UI step checks
 * the current dispatcher and re-posts itself to the right thread. After its first render, the
 * window asks the main dispatcher to finish image loading. The library's progress events move the
 * bar, and its finished event triggers creation of the main window. mState lets OnClosing refuse
 * to close the splash until it has hidden itself.
 */
using System.Windows;
using Ralbevio.LannoRex.Sketch.Properties;
using Ralbevio.LannoRex.Sketch.UI;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using System;
namespace Ralbevio.LannoRex.Sketch
{
	/// <summary>
	/// Interaction logic for SplashWindow.xaml
	/// </summary>
	public partial class SplashWindow : Window
	{
		#region Fields

		/// <summary>
		/// 0 before the first render, 1 once finishImages is queued, and 3 once the window has
		/// hidden itself. It is volatile because several threads read and write it.
		/// </summary>
		private volatile int mState;
		Dispatcher mMainDispatcher;
		private volatile DiagramWindow mMainWindow;

		#endregion

		#region Constructor

		/// <summary>
		/// Subscribes to the static image events first. If the images are already initialized, the
		/// main window is loaded at once instead of waiting for the finished event.
		/// </summary>
		public SplashWindow(Dispatcher mainDispatcher)
		{
			mMainDispatcher = mainDispatcher;
			InitializeComponent();

			ImageLibrary.ImageInitializationProgress += ImageLibrary_ImageInitializationProgress;
			ImageLibrary.ImageInitializationFinished += this.ImageLibrary_ImageInitializationFinished;

			if (ImageLibrary.AreImagesInitialized)
			{
				this.loadMainWindow();
			}
		}

		#endregion

		#region Image library progress handlers

		private void ImageLibrary_ImageInitializationFinished(object sender, EventArgs e)
		{
			setIndeterminateProgress();

			loadMainWindow();
		}

		#endregion

		/// <summary>
		/// BeginInvoke queues the call on the main dispatcher without blocking the caller. The
		/// window is then created on that thread, and the splash is hidden synchronously before the
		/// main window is shown.
		/// </summary>
		private void loadMainWindow()
		{
			if (Dispatcher.CurrentDispatcher != mMainDispatcher)
			{
				mMainDispatcher.BeginInvoke(new Action(loadMainWindow));
				return;
			}

			mMainWindow = new DiagramWindow();

			hide();

			// Show DiagramWindow
			mMainWindow.Show();
		}

		private void hide()
		{
			if (Dispatcher.CurrentDispatcher != this.Dispatcher)
			{
				this.Dispatcher.Invoke(new Action(hide));
				return;
			}

			// State 3 is set before hiding so that a later Close is no longer cancelled by
			// OnClosing.
			mState = 3;
			Hide();
		}

		private void setIndeterminateProgress()
		{
			if (Dispatcher.CurrentDispatcher != this.Dispatcher)
			{
				this.Dispatcher.Invoke(new Action(setIndeterminateProgress));
				return;
			}

			this.progressBar.IsIndeterminate = true;
		}

		#region Event Handlers

		protected override void OnContentRendered(EventArgs e)
		{
			// On the first render, image finishing is only queued on the main dispatcher, so the
			// splash is already visible while that work runs.
			if (mState == 0)
			{
				mState = 1;

				mMainDispatcher.BeginInvoke(new Action(finishImages));
			}
			else if (mState == 2)
			{
				setIndeterminateProgress();
				loadMainWindow();
			}
		}

		private void finishImages()
		{
			ImageLibrary.FinishImageLoading();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (mState < 3)
			{
				e.Cancel = true;
			}

			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// The ImageLibrary events are static; unsubscribing here keeps them from holding this
			// closed window alive.
			base.OnClosed(e);
			ImageLibrary.ImageInitializationProgress -= ImageLibrary_ImageInitializationProgress;
			ImageLibrary.ImageInitializationFinished -= this.ImageLibrary_ImageInitializationFinished;
		}

		#endregion

		#region Image library progress event handler

		private void ImageLibrary_ImageInitializationProgress(object sender, ImageInitializationProgressEventArgs e)
		{
			if (Dispatcher.CurrentDispatcher != this.Dispatcher)
			{
				this.Dispatcher.Invoke(new Action<object, ImageInitializationProgressEventArgs>(this.ImageLibrary_ImageInitializationProgress), sender, e);
				return;
			}

			// Index is zero-based, so Index 4 of Count 10 gives 50. Progress is skipped when Count
			// is 0 to avoid dividing by zero.
			if (e.Count > 0)
			{
				progressBar.Value = (e.Index + 1.0) / e.Count * 100.0;
			}
		}
		#endregion
	}
}
