/*
 * Extends the Actipro double edit box so that every change of its value raises Executed with the
 * control's Command and CommandParameter, and lets it take part in ribbon command parameter
 * exchange. Before a command runs, UpdateCommandParameter copies the current value into the
 * NullableDoubleValueCommandParameter. Afterwards, ApplyCommandParameter writes a handler's
 * updated value back, while the mSuspendCommands flag keeps that write from raising Executed
 * again. Clone uses reflection to build a control of the same runtime type, and CloneTo copies the
 * editor and command settings unless a Cloning handler has marked the work handled.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Editors;
using ActiproSoftware.Windows.Controls.Ribbon.UI;
using Ralbevio.LannoRex.Sketch.Properties;
using ActiproSoftware.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Represents a version of the <see cref="DoubleEditBox"/> control that exposes a command property.
	/// </summary>
	internal class ParameterDoubleEditBox : DoubleEditBox, IUseCommandParameter, ICustomCommandControl, ICloneable {
		/// <summary>
		/// The underlying dependency property for the Command property.
		/// </summary>
		public static DependencyProperty CommandProperty;
		/// <summary>
		/// The underlying dependency property for the Command Parameter property.
		/// </summary>
		public static DependencyProperty CommandParameterProperty;

		/// <summary>
		/// Set only while ApplyCommandParameter writes a handler's value back, so the
		/// OnValueChanged caused by that write does not raise Executed a second time.
		/// </summary>
		private bool mSuspendCommands;

		/// <summary>
		/// Registers this type as an extra owner of the ribbon service's Command and
		/// CommandParameter properties, so values set through the ribbon service or through the
		/// wrapper properties below land on the same dependency properties.
		/// </summary>
		static ParameterDoubleEditBox() {
			CommandProperty = RibbonControlService.CommandProperty.AddOwner(typeof(ParameterDoubleEditBox));
			CommandParameterProperty = RibbonControlService.CommandParameterProperty.AddOwner(typeof(ParameterDoubleEditBox));
		}
		
		/// <summary>
		/// Initializes a new <see cref="ParameterDoubleEditBox"/> control.
		/// </summary>
		public ParameterDoubleEditBox() : base() {
			// Each new instance gets its own parameter object, which UpdateCommandParameter and
			// ApplyCommandParameter recognise; any other parameter type makes both methods do
			// nothing.
			this.CommandParameter = new NullableDoubleValueCommandParameter();
		}

		#region ICloneable Members

		/// <summary>
		/// Returns a new control of the same type as the current control instance and clones its settings.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// If a constructor that takes no arguments does not exist, this method will throw an <see cref="InvalidOperationException"/>.
		/// Derived classes that require a specific cloning behavior should override the <see cref="CloneTo"/> method.
		/// </remarks>
		public object Clone() {
			// Looks up a public parameterless constructor on the runtime type, so a derived
			// control clones as the derived type rather than as this base class.
			ConstructorInfo ctor = this.GetType().GetConstructor(Type.EmptyTypes);
			if (ctor == null) throw new InvalidOperationException(Properties.Resources.InvalidOperationException_EmptyCtorRequired);

			ParameterDoubleEditBox cloned = (ParameterDoubleEditBox)ctor.Invoke(null);
			// The new control keeps its constructor defaults, including a fresh command parameter,
			// until CloneTo overwrites them.
			this.CloneTo(cloned);
			return cloned;
		}

		/// <summary>
		/// Clones the current control to another control.
		/// </summary>
		/// <param name="other">Another control instance to clone to.</param>
		/// <remarks>
		/// Derived classes that override this method MUST always call the inherited method at the beginning of
		/// their implementation in order to get a chance to set the handled flag.
		/// </remarks>
		protected virtual void CloneTo(ParameterDoubleEditBox other) {
			// The Cloning event is raised before any property is copied; a handler that sets
			// Handled takes over the copy, and none of the assignments below run.
			CloningEventArgs<ParameterDoubleEditBox> cloningEventArgs = new CloningEventArgs<ParameterDoubleEditBox>(this, other);
			this.OnCloning(cloningEventArgs);
			if (!cloningEventArgs.Handled) {
				other.Width = this.Width;
				other.AllowNaN = this.AllowNaN;
				other.AllowInfinity = this.AllowInfinity;
				other.CheckBoxVisibility = this.CheckBoxVisibility;
				other.Format = this.Format;
				other.Minimum = this.Minimum;
				other.Maximum = this.Maximum;
				other.SpinBehavior = this.SpinBehavior;
				other.SpinnerVisibility = this.SpinnerVisibility;
				other.StepValue = this.StepValue;
				other.Command = this.Command;
				// Assigns this control's parameter object itself, replacing the fresh one from the
				// constructor, so both controls then share one parameter instance.
				other.CommandParameter = this.CommandParameter;
				other.NullContent = this.NullContent;
				other.StringValueConverter = this.StringValueConverter;
			}
		}

		#endregion

		#region IUseCommandParameter Members

		/// <summary>
		/// Updates the <see cref="CommandParameter"/> before the command is executed.
		/// </summary>
		/// <param name="parameter">The command parameter that should be updated before the command is executed.</param>
		public void UpdateCommandParameter(object parameter) {
			NullableDoubleValueCommandParameter localParameter = parameter as NullableDoubleValueCommandParameter;
			if (localParameter != null) {
				// Value and UpdatedValue both start as the current value and Handled is cleared,
				// so unless a command handler sets Handled, ApplyCommandParameter leaves the
				// control unchanged.
				localParameter.Value = this.Value;
				localParameter.UpdatedValue = localParameter.Value;
				localParameter.Handled = false;
			}
		}

		/// <summary>
		/// Applies the <see cref="CommandParameter"/> after the command is executed.
		/// </summary>
		/// <param name="parameter">The command parameter that should be applied.</param>
		public void ApplyCommandParameter(object parameter) {
			NullableDoubleValueCommandParameter localParameter = parameter as NullableDoubleValueCommandParameter;
			// Only a parameter marked Handled is applied; for example, a handler that sets
			// UpdatedValue to 2.5 and Handled to true makes the box show 2.5 without a new
			// Executed event.
			if ((localParameter != null) && (localParameter.Handled)) {
				try {
					this.mSuspendCommands = true;
					this.Value = localParameter.UpdatedValue;
				}
				finally {
					// Reset in finally so an exception from the Value setter cannot leave commands
					// suspended for good.
					this.mSuspendCommands = false;
				}
			}
		}

		#endregion

		
		protected override void OnValueChanged(PropertyChangedRoutedEventArgs<double?> e) {
			base.OnValueChanged(e);
			// Runs after the base handling for every value change, whether typed, spun or set from
			// code, except the write-back done by ApplyCommandParameter.
			this.execute();
		}

		private void execute() {
			if (!this.mSuspendCommands) {
				this.OnExecuted(new CustomCommandEventArgs(this.Command, this.CommandParameter));
			}
		}

		/// <summary>
		/// Returns or sets the <see cref="ICommand"/> to invoke.
		/// </summary>
		public ICommand Command {
			get { return (ICommand)this.GetValue(CommandProperty); }
			set { this.SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// Returns or sets the parameter for the <see cref="Command"/> property.
		/// </summary>
		public object CommandParameter {
			get { return this.GetValue(CommandParameterProperty); }
			set { this.SetValue(CommandParameterProperty, value); }
		}

		/// <summary>
		/// Raises the <see cref="Executed"/> event.
		/// </summary>
		/// <param name="e">An <see cref="CustomCommandEventArgs"/> that contains the event data.</param>
		protected virtual void OnExecuted(CustomCommandEventArgs e) {
			EventHandler<CustomCommandEventArgs> handler = this.Executed;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// Occurs when the control is executed.
		/// </summary>
		public event EventHandler<CustomCommandEventArgs> Executed;

		/// <summary>
		/// Raises the <see cref="Cloning"/> event.
		/// </summary>
		/// <param name="e">A <see cref="CloningEventArgs{TControl}"/> that contains the event data.</param>
		protected virtual void OnCloning(CloningEventArgs<ParameterDoubleEditBox> e) {
			EventHandler<CloningEventArgs<ParameterDoubleEditBox>> handler = this.Cloning;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// Occurs when the control is cloning to another control.
		/// </summary>
		public event EventHandler<CloningEventArgs<ParameterDoubleEditBox>> Cloning;
	}
}
