/*
 * Changes the native chrome of WPF windows through Win32 calls on their handles. HideIcon attaches
 * two one-shot handlers: when the handle is created, one adds a modal-dialog frame style and
 * clears the small and large icons; after Loaded, the other clears both icons again. Two attached
 * boolean properties, both defaulting to true, decide whether the minimize and maximize boxes
 * appear in the window style. A change applies at once if the handle exists, or waits for
 * SourceInitialized. Each application rereads both properties, so either change rewrites both
 * style bits.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal static class WindowUtility
    {
        #region Public Methods

        /// <summary>
        /// Causes the icon of the specified window to be hidden.
        /// </summary>
        /// <param name="window">The window in which to hide its icon.</param>
        public static void HideIcon(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            // SourceInitialized fires when the HWND is created, before the window is shown, and
            // Loaded fires later. Each handler removes itself on its first run, so the work
            // happens once per window.
            window.SourceInitialized += hideIconWindow_SourceInitialized;
            window.Loaded += hideIconWindow_Loaded;
        }

        #endregion Public Methods

        #region Methods

        #region Private Methods

        /// <summary>
        /// Runs right after the window's HWND exists but before the window is first shown, so the
        /// frame and icon changes are in place when it appears.
        /// </summary>
        private static void hideIconWindow_SourceInitialized(object sender, EventArgs e)
        {
            var window = (Window)sender;
            if (window == null)
            {
                return;
            }
            window.SourceInitialized -= hideIconWindow_SourceInitialized;

            // Add WS_EX_DLGMODALFRAME extended style and alter frame
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Reads the current extended style so that OR-ing in WS_EX_DLGMODALFRAME keeps every
            // other extended bit.
            NativeMethods.WindowStyleEx exStyle = (NativeMethods.WindowStyleEx)NativeMethods.GetWindowLong(
                new HandleRef(window, hwnd),
                NativeMethods.WindowLongIndex.GWL_EXSTYLE);

            NativeMethods.SetWindowLong(
                new HandleRef(window, hwnd),
                NativeMethods.WindowLongIndex.GWL_EXSTYLE,
                exStyle | NativeMethods.WindowStyleEx.WS_EX_DLGMODALFRAME);

            // Changing the style doesn't redraw the frame by itself; SWP_FRAMECHANGED makes
            // Windows recompute it. NOSIZE, NOMOVE and NOZORDER make it ignore the zero position
            // and size and the empty insert-after handle.
            NativeMethods.SetWindowPos(
                new HandleRef(window, hwnd),
                new HandleRef(),
                0,
                0,
                0,
                0,
                NativeMethods.ShowWindowFlags.SWP_NOSIZE | NativeMethods.ShowWindowFlags.SWP_NOMOVE | NativeMethods.ShowWindowFlags.SWP_NOZORDER | NativeMethods.ShowWindowFlags.SWP_FRAMECHANGED);

            // Set the window icon to nothing, in XP this hides it, in Vista the icon is in the top left still, but pressing it shows no menu
            NativeMethods.SendMessage(
                new HandleRef(window, hwnd),
                NativeMethods.Message.WM_SETICON,
                IntPtr.Zero,
                IntPtr.Zero);

            // WM_SETICON with wParam 0 targets the small icon and with 1 the large icon; an lParam
            // of zero removes that icon.
            NativeMethods.SendMessage(
                new HandleRef(window, hwnd),
                NativeMethods.Message.WM_SETICON,
                new IntPtr(1),
                IntPtr.Zero);
        }

        private static void hideIconWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            if (window == null)
            {
                return;
            }
            window.Loaded -= hideIconWindow_Loaded;

            // By Loaded the window has been shown, so clearing both icons again also removes any
            // icon set on the handle after SourceInitialized.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;

            // Set the window icon to nothing, in XP this hides it, in Vista the icon is in the top left still, but pressing it shows no menu
            NativeMethods.SendMessage(
                new HandleRef(window, hwnd),
                NativeMethods.Message.WM_SETICON,
                IntPtr.Zero,
                IntPtr.Zero);

            NativeMethods.SendMessage(
                new HandleRef(window, hwnd),
                NativeMethods.Message.WM_SETICON,
                new IntPtr(1),
                IntPtr.Zero);
        }

        #endregion Private Methods

        #endregion Methods

        #region Properties

        #region Public Properties

        /// <summary>
        /// Gets the value indicating whether the minimize button is enabled.
        /// </summary>
        public static readonly DependencyProperty MinimizeButtonProperty = DependencyProperty.RegisterAttached("MinimizeButton", typeof(bool), typeof(WindowUtility),
          new FrameworkPropertyMetadata(true, OnMinimizeMaximizeButtonChanged)
          );

        /// <summary>
        /// Gets the value indicating whether the maximize button is enabled.
        /// </summary>
        public static readonly DependencyProperty MaximizeButtonProperty = DependencyProperty.RegisterAttached("MaximizeButton", typeof(bool), typeof(WindowUtility),
            new FrameworkPropertyMetadata(true, OnMinimizeMaximizeButtonChanged)
            );

        /// <summary>
        /// Gets a value indicating whether the minimize button is enabled.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>true if the minimize button is enabled; otherwise, false.</returns>
        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static bool GetMinimizeButton(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            return (bool)window.GetValue(MinimizeButtonProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the minimize button is enabled.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="value">if set to <c>true</c> the minimize button is enabled.</param>
        public static void SetMinimizeButton(Window window, bool value)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            window.SetValue(MinimizeButtonProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the maximize button is enabled.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>true if the maximize button is enabled; otherwise, false.</returns>
        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static bool GetMaximizeButton(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            return (bool)window.GetValue(MaximizeButtonProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the maximize button is enabled.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="value">if set to <c>true</c> the maximize button is enabled.</param>
        public static void SetMaximizeButton(Window window, bool value)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            window.SetValue(MaximizeButtonProperty, value);
        }

        /// <summary>
        /// Called when either of the attached properties change.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event data.</param>
        private static void OnMinimizeMaximizeButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a Window target takes effect; on any other element the value is stored but
            // ignored.
            var window = d as Window;
            if (window != null)
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                // A zero handle means the HWND doesn't exist yet, so the styles wait for
                // SourceInitialized. If both properties change before that, the handler is
                // attached twice. Each run detaches one copy and reapplies both bits, giving the
                // same result.
                if (hwnd == IntPtr.Zero)
                {
                    window.SourceInitialized += window_SourceInitialized;
                }
                else
                {
                    setWindowMinimizeAndMaximizeStyles(window, hwnd);
                }
            }
        }

        /// <summary>
        /// Applies the minimize and maximize styles once the window has a handle.
        /// </summary>
        /// <param name="sender">The source window of the event.</param>
        /// <param name="e">The event data.</param>
        private static void window_SourceInitialized(object sender, EventArgs e)
        {
            var window = sender as Window;
            if (window != null)
            {
                // Only do once
                window.SourceInitialized -= window_SourceInitialized;
            }

            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            setWindowMinimizeAndMaximizeStyles(window, hwnd);
        }

        /// <summary>
        /// Set window style for disabling maximize and minimize buttons.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="hwnd">HWND for the window.</param> 
        private static void setWindowMinimizeAndMaximizeStyles(Window window, IntPtr hwnd)
        {
            // Reads the current style so only the two box bits change and every other WS_ bit is
            // kept.
            NativeMethods.WindowStyle currentStyle = (NativeMethods.WindowStyle)NativeMethods.GetWindowLong(
                new HandleRef(window, hwnd),
                NativeMethods.WindowLongIndex.GWL_STYLE);

            bool hideMinimize = GetMinimizeButton(window);
            bool hideMaximize = GetMaximizeButton(window);

            // When hideMinimize is true, WS_MINIMIZEBOX is set, otherwise cleared, and likewise
            // for hideMaximize and WS_MAXIMIZEBOX. With MaximizeButton false and MinimizeButton at
            // its default true, the minimize box stays and the maximize box is removed.
            if (hideMinimize)
            {
                currentStyle |= NativeMethods.WindowStyle.WS_MINIMIZEBOX;
            }
            else
            {
                currentStyle &= ~NativeMethods.WindowStyle.WS_MINIMIZEBOX;
            }

            if (hideMaximize)
            {
                currentStyle |= NativeMethods.WindowStyle.WS_MAXIMIZEBOX;
            }
            else
            {
                currentStyle &= ~NativeMethods.WindowStyle.WS_MAXIMIZEBOX;
            }

            NativeMethods.SetWindowLong(
                new HandleRef(window, hwnd),
                NativeMethods.WindowLongIndex.GWL_STYLE,
                currentStyle);
        }

        #endregion Public Properties

        #endregion Properties
    }
}
