/*
 * Shows an XPS document read-only in a viewer, keeps hyperlinks in it from navigating, and
 * remembers the window's placement between sessions. One constructor takes an existing
 * XpsDocument. The other builds an XpsContainer from raw bytes, which the dialog then owns and
 * releases in Dispose. OnSourceInitialized restores the placement from user settings once the
 * native handle exists. OnClosing captures the placement again and stores it as Base64 of the raw
 * WINDOWPLACEMENT bytes, so the two byte helpers must agree on the struct layout.
 */
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Xps.Packaging;
using System.ComponentModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal partial class PrintPreviewDialog : Window, IDisposable, IComponentConnector
	{
		#region member variables
		/// <summary>
		/// Set only by the byte-array constructor and released in Dispose; it stays null when an
		/// XpsDocument is passed in.
		/// </summary>
		private XpsContainer mContainer;
		#endregion

		#region constructors
		public PrintPreviewDialog(ApplicationContext context, XpsDocument document)
		{
			WindowUtility.HideIcon(this);

			this.InitializeComponent();

			DiagramWindow.SetContext(this.viewer, context);
			// Registering on the viewer catches RequestNavigate as it bubbles up from any
			// hyperlink on the shown pages, so this one handler covers every link.
			this.viewer.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(this.viewer_RequestNavigate));
			viewer.Document = XpsContainer.GetValidFixedDocumentSequence(document);
		}

		public PrintPreviewDialog(ApplicationContext context, byte[] xpsDocument)
		{
			WindowUtility.HideIcon(this);

			this.InitializeComponent();

			DiagramWindow.SetContext(this.viewer, context);
			this.viewer.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(this.viewer_RequestNavigate));
			// Kept in a field so the container outlives the document the viewer is showing.
			mContainer = new XpsContainer(xpsDocument);
			this.viewer.Document = XpsContainer.GetValidFixedDocumentSequence(mContainer.Document);
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Marking the event handled stops the navigation, so clicking a link in the preview does
		/// nothing.
		/// </summary>
		private void viewer_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// disable hyperlinks in PV
			e.Handled = true;
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// The viewer lets go of the document before the container it came from is disposed.
		/// </summary>
		public void Dispose()
		{
			// release resources
			viewer.Document = null;
			if( mContainer != null ) {
				mContainer.Dispose();
			}
		}
		#endregion

		#region event handlers
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// accept print confirmation from the user
			DialogResult = true;
		}
		#endregion

		#region window overrides
		/// <summary>
		/// At this point the native handle exists but the window is not yet shown, so
		/// SetWindowPlacement takes effect before the first paint. With no saved setting, the WPF
		/// default placement is left as is.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			// always try to size the window to the last used position/size
			var placement = Settings.Default.PrintPreviewDialog_Placement;
			if( !string.IsNullOrEmpty(placement) ) {
				NativeMethods.WINDOWPLACEMENT? windowPlacement;
				byte[] data = Convert.FromBase64String(placement);
				try {
					// A length mismatch gives null, and any non-fatal exception is also treated as
					// an unreadable setting; the three fatal exception types are rethrown.
					windowPlacement = bytesToPlacement(data);
				}
				catch( Exception ex ) {
					if( ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException ) {
						throw;
					}
					windowPlacement = null;
				}

				var helper = new WindowInteropHelper(this);
				var handle = helper.Handle;
				NativeMethods.WINDOWPLACEMENT lpwndpl;
				if( windowPlacement.HasValue ) {
					lpwndpl = windowPlacement.Value;
				}
				else {
					// Fallback that keeps the rectangle the system currently reports but opens the
					// window maximized.
					lpwndpl = new NativeMethods.WINDOWPLACEMENT();
					NativeMethods.GetWindowPlacement(new HandleRef(this, handle), out lpwndpl);
					lpwndpl.showCmd = NativeMethods.ShowWindowCommand.SW_SHOWMAXIMIZED;
				}
				// The stored bytes may carry any length value, so it is reset to the real struct
				// size that SetWindowPlacement expects.
				lpwndpl.length = Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));

				// never minimize
				lpwndpl.flags = 0;
				// Any other command, such as minimized, becomes normal, so the dialog never
				// reopens minimized.
				if( lpwndpl.showCmd != NativeMethods.ShowWindowCommand.SW_SHOWNORMAL &&
					lpwndpl.showCmd != NativeMethods.ShowWindowCommand.SW_SHOWMAXIMIZED ) {
					lpwndpl.showCmd = NativeMethods.ShowWindowCommand.SW_SHOWNORMAL;
				}
				NativeMethods.SetWindowPlacement(new HandleRef(this, handle), ref lpwndpl);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// remember placement and size after closing
			if( e == null )
				throw new ArgumentNullException("e");

			var placement = new NativeMethods.WINDOWPLACEMENT();
			var helper = new WindowInteropHelper(this);
			var handle = helper.Handle;
			// GetWindowPlacement also reports the normal-state rectangle while the window is
			// maximized, so both the size and the maximized state survive.
			NativeMethods.GetWindowPlacement(new HandleRef(this, handle), out placement);
			Settings.Default.PrintPreviewDialog_Placement = Convert.ToBase64String(placementToBytes(placement));
			// A failed Save is ignored so the window still closes; the placement is simply not
			// persisted.
			try {
				Settings.Default.Save();
			}
			#pragma warning disable 0168
			catch( Exception ex ) {
			}
			#pragma warning restore 0168

			base.OnClosing(e);
		}
		#endregion

		#region private static methods
		/// <summary>
		/// Marshals the struct into an unmanaged buffer, copies that into a managed array and frees
		/// the buffer in finally; the result is always exactly Marshal.SizeOf bytes.
		/// </summary>
		private static byte[] placementToBytes(NativeMethods.WINDOWPLACEMENT placement)
		{
			int size = Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));
			byte[] data = new byte[size];
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try {
				Marshal.StructureToPtr(placement, buffer, false);
				Marshal.Copy(buffer, data, 0, size);
			}
			finally {
				Marshal.FreeHGlobal(buffer);
			}
			return data;
		}

		/// <summary>
		/// The reverse of placementToBytes. Null or an array of any other length returns null, so
		/// the caller falls back to a maximized window.
		/// </summary>
		private static NativeMethods.WINDOWPLACEMENT? bytesToPlacement(byte[] data)
		{
			int size = Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));
			if( data == null || data.Length != size ) {
				return null;
			}
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try {
				Marshal.Copy(data, 0, buffer, size);
				return (NativeMethods.WINDOWPLACEMENT)Marshal.PtrToStructure(buffer, typeof(NativeMethods.WINDOWPLACEMENT));
			}
			finally {
				Marshal.FreeHGlobal(buffer);
			}
		}
		#endregion
	}
}
