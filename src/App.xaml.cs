/*
 * Starts the application: a splash window runs on its own STA thread while the main thread merges
 * the theme resources, registers commands and binds cut, copy and paste on the shared text box
 * context menu. The splash window is kept in a volatile field so the main thread can later close
 * it. After setup, the first unhandled dispatcher exception opens a report dialog, and every
 * unhandled exception ends the process with exit code 1.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Threading;
using System.Windows.Input;
using Ralbevio.LannoRex.Sketch.UI;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Reflection;
using System.ComponentModel;
using FogBugz;

namespace Ralbevio.LannoRex.Sketch
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Reads the volatile field once into a local so the null check and the close use the same
		/// window; before the splash thread creates it, nothing happens.
		/// </summary>
		internal void CloseSplashWindow() {
			SplashWindow window = mSplashWindow;
			if (window != null) {
				closeSplashWindow( window );
			}
		}

		private void closeSplashWindow( SplashWindow window ) {
 			// A WPF window may only be used from the thread that created it, so when its
 			// dispatcher differs from the application's, the call is posted to the window's
 			// dispatcher instead.
 			if (Dispatcher != window.Dispatcher ) {
				window.Dispatcher.BeginInvoke( (Action<SplashWindow>)closeSplashWindow, window );
				return;
			}
			window.Close();
		}

		/// <summary>
		/// Runs on the splash thread; ShowDialog blocks it in the window's own message loop while
		/// the main thread keeps starting up.
		/// </summary>
		private void showSplash( object dispatcher ) {
			mSplashWindow = new SplashWindow( (Dispatcher)dispatcher );
			mSplashWindow.ShowDialog();
		}

		protected override void OnStartup( StartupEventArgs e ) {
			ImageHelper.Init( Dispatcher );
			Thread thread = new Thread( showSplash );
			thread.SetApartmentState( ApartmentState.STA );
			thread.Start( Dispatcher );

			ResourceDictionary resourceDictionary = new ResourceDictionary();
			// ThemeDictionaryExtension needs a service provider naming the target object and
			// property, which TargetProvider supplies outside XAML.
			try {
				resourceDictionary.Source =
					(Uri)new ThemeDictionaryExtension( "Ralbevio.LannoRex.Sketch" ).ProvideValue(
						new TargetProvider( resourceDictionary, "Source" ) );
			}
			catch ( System.IO.IOException ) {
				// If loading the theme-specific dictionary fails with an IOException, the generic
				// theme dictionary is used instead.
				resourceDictionary.Source = new Uri( "/Ralbevio.LannoRex.Sketch;component/themes/generic.xaml", UriKind.RelativeOrAbsolute );
			}
			// Merged before the context menu setup, because FindResource there looks the menu up
			// in these resources.
			Resources.MergedDictionaries.Add( resourceDictionary );
			CommandUtility.RegisterStandardCommands();
			initializeTextBoxContextMenu();

			// Subscribed last, so only exceptions raised after this point reach the crash
			// reporter.
			DispatcherUnhandledException += App_DispatcherUnhandledException;
			base.OnStartup( e );
		}

		/// <summary>
		/// Set by the first unhandled exception, so one raised while the report dialog's nested
		/// message loop runs skips reporting and goes straight to exit.
		/// </summary>
		private bool mHasHandledCrash = false;

		/// <summary>
		/// The menu is shared, so bindings sit on the menu itself and each handler finds its text
		/// box through the placement target; a resource that is not a ContextMenu gets none.
		/// </summary>
		private void initializeTextBoxContextMenu() {
			ContextMenu contextMenu = this.FindResource( "TextBoxContextMenu" ) as ContextMenu;
			if ( contextMenu != null ) {
				contextMenu.CommandBindings.Add( new CommandBinding(
					ApplicationCommands.Cut, textBoxExecutedCut, canTextBoxExecuteCut ) );
				contextMenu.CommandBindings.Add( new CommandBinding(
					ApplicationCommands.Copy, textBoxExecutedCopy, canTextBoxExecuteCopy ) );
				contextMenu.CommandBindings.Add( new CommandBinding(
					ApplicationCommands.Paste, textBoxExecutedPaste, canTextBoxExecutePaste ) );
			}
		}

		private static TextBox getContextMenuTextBox( object sender ) {
			ContextMenu contextMenu = sender as ContextMenu;
			if ( contextMenu != null ) {
				return contextMenu.PlacementTarget as TextBox;
			}
			return null;
		}

		/// <summary>
		/// Enabled only with a selection, e.g. 0 selected characters disables Cut; without a text
		/// box CanExecute stays false. Handled stops further routing.
		/// </summary>
		private void canTextBoxExecuteCut( object sender, CanExecuteRoutedEventArgs e ) {
			TextBox textBox = getContextMenuTextBox( sender );
			if ( textBox != null ) {
				e.CanExecute = textBox.SelectionLength > 0;
			}
			e.Handled = true;
		}
		private void textBoxExecutedCut( object sender, ExecutedRoutedEventArgs e ) {
			TextBox textBox = getContextMenuTextBox( sender );
			if ( textBox != null && textBox.SelectionLength > 0 ) {
				textBox.Cut();
			}
			e.Handled = true;
		}
		private void canTextBoxExecuteCopy( object sender, CanExecuteRoutedEventArgs e ) {
			TextBox textBox = getContextMenuTextBox( sender );
			if ( textBox != null ) {
				e.CanExecute = textBox.SelectionLength > 0;
			}
			e.Handled = true;
		}
		private void textBoxExecutedCopy( object sender, ExecutedRoutedEventArgs e ) {
			TextBox textBox = getContextMenuTextBox( sender );
			if ( textBox != null && textBox.SelectionLength > 0 ) {
				textBox.Copy();
			}
			e.Handled = true;
		}
		private void canTextBoxExecutePaste( object sender, CanExecuteRoutedEventArgs e ) {
			TextBox textBox = getContextMenuTextBox( sender );
			if ( textBox != null ) {
				e.CanExecute = Clipboard.ContainsText();
			}
			e.Handled = true;
		}
		private void textBoxExecutedPaste( object sender, ExecutedRoutedEventArgs e ) {
			TextBox textBox = getContextMenuTextBox( sender );
			if ( textBox != null ) {
				textBox.Paste();
			}
			e.Handled = true;
		}

		/// <summary>
		/// Submits only when the dialog returns true, which Send sets; by then the dialog's closing
		/// handler has appended the user's comments to ExtraInformation.
		/// </summary>
		private static void reportUnhandledException( Exception ex ) {
			// Initialize Crash Report
			BugReport bugReport = new BugReport( Sketch.Properties.Settings.Default.BugReport_SubmitUrl,
				"Crash Reporter" );

			bugReport.Project = "LannoRex Sketch";
			bugReport.Area = "Unhandled Exceptions";
			bugReport.Description = ex.Message;

			// This will add in the exception information
			bugReport.SetException( ex, true, "{0}.{1}.{2}.{3}" );

			// Add in all current executing modules
			bugReport.AppendAssemblyList();

			// Show the dialog and pressing submit will send it
			ExceptionReportDialog dlg = new ExceptionReportDialog( bugReport );
			if ( dlg.ShowDialog() == true ) {
				bugReport.Submit();
			}
		}

		/// <summary>
		/// Marks the exception handled and exits with code 1 whether or not a report was sent.
		/// </summary>
		private void App_DispatcherUnhandledException( object sender, DispatcherUnhandledExceptionEventArgs e ) {
			if ( !mHasHandledCrash ) {
				mHasHandledCrash = true;
				reportUnhandledException( e.Exception );
			}
			e.Handled = true;
			System.Environment.Exit( 1 );
		}

		private volatile SplashWindow mSplashWindow = null;

		private class TargetProvider : IServiceProvider, IProvideValueTarget, IXamlTypeResolver {
			private object mTarget;
			private object mProperty;

			/// <summary>
			/// Keeps the first hit of three lookups: a public instance CLR property, a
			/// TypeDescriptor property, then for dependency objects a public static
			/// DependencyProperty field named as given or with the Property suffix.
			/// </summary>
			public TargetProvider( object target, string property ) {
				mTarget = target;
				if ( mTarget != null && !string.IsNullOrEmpty( property ) ) {
					mProperty = mTarget.GetType().GetProperty( property, BindingFlags.Instance | BindingFlags.Public );
					if ( mProperty == null ) {
						mProperty = TypeDescriptor.GetProperties( target )[property];
						if ( mProperty == null ) {
							DependencyObject dependencyObject = mTarget as DependencyObject;
							if ( dependencyObject != null ) {
								FieldInfo field = mTarget.GetType().GetField( property,
									BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField );
								if ( field == null || field.FieldType != typeof( DependencyProperty ) ) {
									field = mTarget.GetType().GetField( property + "Property",
										BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField );
								}
								if ( field != null && field.FieldType == typeof( DependencyProperty ) ) {
									mProperty = field.GetValue( null );
								}
							}
						}
					}
				}
			}

			public object GetService( Type serviceType ) {
				if ( serviceType != null && serviceType.IsAssignableFrom( GetType() ) ) {
					return this;
				}
				return null;
			}

			public object TargetObject {
				get {
					return mTarget;
				}
			}

			public object TargetProperty {
				get {
					return mProperty;
				}
			}

			public Type Resolve( string qualifiedTypeName ) {
				return Type.GetType( qualifiedTypeName );
			}
		}
	}
}
