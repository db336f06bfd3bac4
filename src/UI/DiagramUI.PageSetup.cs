/*
 * Connects the ribbon's page orientation, paper size and paper size dialog commands to the mockup
 * set's page setup, reporting checked state and the current paper size back through the command
 * parameter. Ribbon controls reach these handlers through CanExecuteCommand and ExecuteCommand,
 * which forward to the command table. Model changes on the diagram control are relayed as
 * DiagramStateChanged, and changes to the special-context flags raise SpecialContextsChanged.
 * Nested helpers carry custom control commands to the table, deliver control Executed events
 * without strong references, and cache combo box item heights by font.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Tool;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon.UI;

using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI {
	internal partial class DiagramUI : NotifyPropertyChanged, IInterfaceScope, IWeakEventListener
	{
		/// <summary>
		/// Handlers of DiagramStateChanged (cp), SpecialContextsChanged (cq) and
		/// SpecialContextIdChanged (cr).
		/// </summary>
		private EventHandler cp, cq, cr;

		/// <summary>
		/// Raised on every model change of the diagram control, with no filtering by change kind.
		/// </summary>
		public event EventHandler DiagramStateChanged {
			add { cp += value; }
			remove { cp -= value; }
		}
		public event EventHandler SpecialContextsChanged {
			add { cq += value; }
			remove { cq -= value; }
		}
		public event EventHandler SpecialContextIdChanged {
			add { cr += value; }
			remove { cr -= value; }
		}

		// PageOrientationPortrait
		bool canSetPageOrientationPortrait(ICommand command, object parameter) {
			if (Enabled) {
				ICheckableCommandParameter check = parameter as ICheckableCommandParameter;
				if (check != null) {
					check.IsChecked = !mContext.MockupSet.PageSetup.IsLandscape;
					check.Handled = true;
				}
				return true;
			}
			return false;
		}
		bool executeSetPageOrientationPortrait(ICommand command, object parameter) {
			if (Enabled) {
				ICheckableCommandParameter check = parameter as ICheckableCommandParameter;
				if (check != null) {
					// Acts only when the button was unchecked (a null IsChecked counts as
					// unchecked). Clicking an already checked orientation leaves it checked, so
					// the pair behaves like radio buttons.
					if (!(check.IsChecked ?? false)) {
						// Set portrait orientation
						mContext.MockupSet.PageSetup.IsLandscape = false;
						check.IsChecked = true;
						check.Handled = true;
					}
				}
				return true;
			}
			return false;
		}
		// PageOrientationLandscape
		bool canSetPageOrientationLandscape(ICommand command, object parameter) {
			if (Enabled) {
				ICheckableCommandParameter check = parameter as ICheckableCommandParameter;
				if (check != null) {
					check.IsChecked = mContext.MockupSet.PageSetup.IsLandscape;
					check.Handled = true;
				}
				return true;
			}
			return false;
		}
		bool executeSetPageOrientationLandscape(ICommand command, object parameter) {
			if (Enabled) {
				ICheckableCommandParameter check = parameter as ICheckableCommandParameter;
				if (check != null) {
					if (!(check.IsChecked ?? false)) {
						// Set landscape orientation
						mContext.MockupSet.PageSetup.IsLandscape = true;
						check.IsChecked = true;
						check.Handled = true;
					}
				}
				return true;
			}
			return false;
		}
		// PaperSize
		bool canSetPaperSize(ICommand command, object parameter) {
			if (Enabled) {
				PaperSizeValueCommandParameter check = parameter as PaperSizeValueCommandParameter;
				if (check != null) {
					// The probe item is built from the current width and height with a null name,
					// since only the dimensions are known here.
					PaperSizeItem current = new PaperSizeItem(null, mContext.MockupSet.PageSetup.PageWidth, mContext.MockupSet.PageSetup.PageHeight);
					if (mKnownPaperSizes.Contains(current)) {
						check.UpdatedValue = current;
					}
					else {
						// A null value tells the gallery that the current page matches no known
						// size.
						check.UpdatedValue = null;
					}
					check.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool executeSetPaperSize(ICommand command, object parameter) {
			if (Enabled) {
				PaperSizeValueCommandParameter check = parameter as PaperSizeValueCommandParameter;
				if (check != null) {
					// A null selection leaves the page unchanged and returns false.
					if (check.Value != null) {
						mContext.MockupSet.PageSetup.PageWidth = check.Value.Width;
						mContext.MockupSet.PageSetup.PageHeight = check.Value.Height;
						check.UpdatedValue = check.Value;
						check.Handled = true;
						return true;
					}
				}
			}
			return false;
		}
		bool canShowPaperSizeDialog(ICommand command, object parameter) {
			return Enabled;
		}
		bool executeShowPaperSizeDialog(ICommand command, object parameter) {
			if (Enabled) {
				// Show paper size dialog here
				PaperSizeDialog pageDialog = new PaperSizeDialog(mContext.MockupSet.PageSetup);
				bool? result = mContext.ShowDialog(pageDialog);
				if (result ?? false) {
					// Only width and height are copied back, and only when the dialog returns
					// true; cancel or a null result leaves the page setup untouched.
					mContext.MockupSet.PageSetup.PageWidth = pageDialog.PageSetup.PageWidth;
					mContext.MockupSet.PageSetup.PageHeight = pageDialog.PageSetup.PageHeight;
				}
			}
			return false;
		}

		void mDiagramControl_Model_Changed(object sender, ModelChangedEventArgs e) {
			OnDiagramStateChanged(EventArgs.Empty);
		}
		void OnDiagramStateChanged(EventArgs e) {
			EventHandler handler = cp;
			if (handler != null)
				handler(this, e);
		}

		#region Implements IInterfaceScope
		public bool CanExecuteCommand(ICommand command, object parameter) {
			return mCommandTable.CanExecuteCommand(command, parameter);
		}
		public bool ExecuteCommand(ICommand command, object parameter) {
			return mCommandTable.ExecuteCommand(command, parameter);
		}
		public bool IsFinalInterfaceScope(ICommand command) {
			return false;
		}
		public DiagramSpecialContexts SpecialContexts {
			get {
				return mSpecialContexts;
			}
		}
		public Object GetSpecialContextId(DiagramSpecialContexts contexts) {
			return null;
		}
		void SetSpecialContext(DiagramSpecialContexts contexts, bool value) {
			// Works on a copy of the mask and stores it only if it changed. For example, with A|B
			// set, clearing B gives A and raises the event, while setting A again gives A|B
			// unchanged and raises nothing.
			DiagramSpecialContexts oldMask = mSpecialContexts;
			if (value) {
				oldMask |= contexts;
			}
			else {
				oldMask &= ~contexts;
			}
			if (oldMask != mSpecialContexts) {
				mSpecialContexts = oldMask;

				OnSpecialContextsChanged(EventArgs.Empty);
			}
		}
		void OnSpecialContextsChanged(EventArgs e) {
			EventHandler handler = cq;
			if (handler != null)
				handler(this, e);
		}
		void OnSpecialContextIdChanged(EventArgs e) {
			EventHandler handler = cr;
			if (handler != null)
				handler(this, e);
		}
		#endregion

		/// <summary>
		/// Key for the item height cache. The family is lower-cased with the invariant culture, so
		/// "Arial" and "arial" share an entry, and a null family becomes the empty string.
		/// </summary>
		struct FontHeightKey : IEquatable<FontHeightKey> {
			string mFamily;
			double mSize;

			public FontHeightKey(string family, double size) {
				mFamily = (family ?? string.Empty).ToLowerInvariant();
				mSize = size;
			}

			public override bool Equals(object obj) {
				if (obj is FontHeightKey) {
					return this.Equals((FontHeightKey)obj);
				}
				return base.Equals(obj);
			}
			public override int GetHashCode() {
				// Shifting the size hash left by 16 before the XOR keeps a size hash from
				// cancelling out a family hash that happens to be equal.
				return (mSize.GetHashCode() << 16) ^ mFamily.GetHashCode();
			}

			#region IEquatable<FontHeightKey> Members

			public bool Equals(FontHeightKey other) {
				// Sizes must match exactly as doubles; 12 and 12.0000001 are different keys.
				return mSize == other.mSize && mFamily == other.mFamily;
			}

			public static bool operator ==(FontHeightKey x, FontHeightKey y) {
				return x.Equals(y);
			}

			public static bool operator !=(FontHeightKey x, FontHeightKey y) {
				return !x.Equals(y);
			}

			#endregion
		}
		/// <summary>
		/// Static, so one cache is shared by every DiagramUI instance.
		/// </summary>
		static Dictionary<FontHeightKey, double> mComboBoxItemHeightTable = new Dictionary<FontHeightKey, double>();


		/// <summary>
		/// Weak event manager for the Executed event of custom command controls, so a subscribed
		/// control does not keep its listener alive.
		/// </summary>
		class ExecutedEventManager : WeakEventManager {
			public static void AddListener(ICustomCommandControl source, IWeakEventListener listener) {
				CurrentManager.ProtectedAddListener(source, listener);
			}
			public static void RemoveListener(ICustomCommandControl source, IWeakEventListener listener) {
				CurrentManager.ProtectedRemoveListener(source, listener);
			}

			#region Implements WeakEventManager
			protected override void StartListening(object source) {
				((ICustomCommandControl)source).Executed += new EventHandler<CustomCommandEventArgs>(OnExecuted);
			}
			protected override void StopListening(object source) {
				((ICustomCommandControl)source).Executed -= new EventHandler<CustomCommandEventArgs>(OnExecuted);
			}
			#endregion
			void OnExecuted(object sender, CustomCommandEventArgs e) {
				DeliverEvent(sender, e);
			}

			static ExecutedEventManager CurrentManager {
				get {
					Type managerType = typeof(ExecutedEventManager);
					ExecutedEventManager manager = WeakEventManager.GetCurrentManager(managerType) as ExecutedEventManager;
					// Created on first use and registered, so later calls reuse the same manager.
					if (manager == null) {
						manager = new ExecutedEventManager();
						WeakEventManager.SetCurrentManager(managerType, manager);
					}
					return manager;
				}
			}
		}
		class CustomCommandControlInfo {
			FrameworkElement mControl;
			ICommand mCommand;

			public CustomCommandControlInfo(FrameworkElement control, ICommand command) {
				mControl = control;
				mCommand = command;
			}
			public FrameworkElement Control {
				get {
					return mControl;
				}
			}
			/// <summary>
			/// The control first refreshes the parameter, the table handler then fills it in, and
			/// the control applies the result afterwards. This order is what lets values such as
			/// UpdatedValue or IsChecked set by the handlers reach the control. The returned flag
			/// becomes the control's IsEnabled state.
			/// </summary>
			public void ProcessCanExecute(CommandTable commandTable) {
				object parameter = RibbonControlService.GetCommandParameter(mControl);
				IUseCommandParameter interact = mControl as IUseCommandParameter;
				if (interact != null) {
					interact.UpdateCommandParameter(parameter);
				}
				bool enable = commandTable.CanExecuteCommand(mCommand, parameter);
				if (interact != null) {
					interact.ApplyCommandParameter(parameter);
				}
				mControl.IsEnabled = enable;
			}
			/// <summary>
			/// Same update, run and apply order as ProcessCanExecute; the table's return value is
			/// ignored.
			/// </summary>
			public void ProcessExecute(CommandTable commandTable) {
				object parameter = RibbonControlService.GetCommandParameter(mControl);
				IUseCommandParameter interact = mControl as IUseCommandParameter;
				if (interact != null) {
					interact.UpdateCommandParameter(parameter);
				}
				commandTable.ExecuteCommand(mCommand, parameter);
				if (interact != null) {
					interact.ApplyCommandParameter(parameter);
				}
			}
		}

		class PaletteSnapDraggingTool : DraggingTool {
			/// <summary>
			/// Snaps a bare point to the grid by calling the tool's protected SnapTo with no part
			/// or diagram supplied.
			/// </summary>
			public Point SnapPoint(Point point) {
				return SnapTo(null, point, null, null);
			}
		}

		private delegate BitmapSource GetDiagramImageCallback(DiagramInfo diagram, double width, double height, double dpi, bool skipUnlicensedGraphic, bool noMargins);
		private delegate int? OrderIndexCallback(int oldIndex, int partCount);
	}
}
