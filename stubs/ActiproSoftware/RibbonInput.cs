// Stands in for the Actipro WPF ribbon commands and command parameters
// (ActiproSoftware.Windows.Controls.Ribbon.Input). Only what src/ uses: RibbonCommand is a working
// RoutedUICommand; the parameters carry values between the controls and the command handlers.
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
	/// <summary>A routed UI command with ribbon images and a screen tip.</summary>
	public class RibbonCommand : RoutedUICommand, INotifyPropertyChanged
	{
		private ImageSource mImageSourceSmall;

		/// <summary>Creates the command <paramref name="name"/> of <paramref name="ownerType"/> labelled <paramref name="label"/>.</summary>
		public RibbonCommand(string name, Type ownerType, string label) : this(name, ownerType, label, null, null, null, null) { }

		/// <summary>Creates a command with large and small images.</summary>
		public RibbonCommand(string name, Type ownerType, string label, string imageSourceLarge, string imageSourceSmall) : this(name, ownerType, label, imageSourceLarge, imageSourceSmall, null, null) { }

		/// <summary>Creates a command with images and a screen tip.</summary>
		public RibbonCommand(string name, Type ownerType, string label, string imageSourceLarge, string imageSourceSmall, string screenTipDescription) : this(name, ownerType, label, imageSourceLarge, imageSourceSmall, screenTipDescription, null) { }

		/// <summary>Creates a command with images, a screen tip and input gestures.</summary>
		public RibbonCommand(string name, Type ownerType, string label, string imageSourceLarge, string imageSourceSmall, string screenTipDescription, InputGestureCollection inputGestures)
			: base(label, name, ownerType, inputGestures)
		{
		}

		/// <summary>Raised when a property of the command changes.</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The small image.</summary>
		public ImageSource ImageSourceSmall
		{
			get { return mImageSourceSmall; }
			set
			{
				mImageSourceSmall = value;
				NotifyPropertyChanged("ImageSourceSmall");
			}
		}

		/// <summary>Raises <see cref="PropertyChanged"/> for <paramref name="propertyName"/>.</summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>The ribbon's own commands.</summary>
	public static class RibbonCommands
	{
		/// <summary>Removes the parameter from the quick-access toolbar.</summary>
		public static readonly RoutedCommand RemoveFromQuickAccessToolBar = new RoutedCommand("RemoveFromQuickAccessToolBar", typeof(RibbonCommands));

		/// <summary>Adds a clone of the parameter to the quick-access toolbar.</summary>
		public static readonly RoutedCommand AddToQuickAccessToolBar = new RoutedCommand("AddToQuickAccessToolBar", typeof(RibbonCommands));

		/// <summary>Moves the quick-access toolbar above or below the ribbon.</summary>
		public static readonly RoutedCommand ToggleQuickAccessToolBarLocation = new RoutedCommand("ToggleQuickAccessToolBarLocation", typeof(RibbonCommands));

		/// <summary>Minimizes or restores the ribbon.</summary>
		public static readonly RoutedCommand ToggleMinimization = new RoutedCommand("ToggleMinimization", typeof(RibbonCommands));
	}

	/// <summary>What a control asks of the handler of a value command.</summary>
	public enum ValueCommandParameterAction
	{
		/// <summary>Run the command with the value.</summary>
		Execute,
		/// <summary>Set the value.</summary>
		Set,
		/// <summary>Set the value (as from an edit box).</summary>
		SetValue,
		/// <summary>Report the current value back in UpdatedValue.</summary>
		Update,
	}

	/// <summary>Lets a control hand a chosen value to a parameter whose value type it does not know.</summary>
	internal interface IValueCommandParameter
	{
		/// <summary>Stores <paramref name="value"/> as the value, with <paramref name="action"/>.</summary>
		void SetChosenValue(object value, ValueCommandParameterAction action);

		/// <summary>Whether the handler has filled in <see cref="UpdatedValue"/>.</summary>
		bool Handled { get; }

		/// <summary>The value the handler sends back.</summary>
		object UpdatedValue { get; }
	}

	/// <summary>A command parameter for commands that can show a checked state.</summary>
	public interface ICheckableCommandParameter
	{
		/// <summary>The checked state the handler reports.</summary>
		bool? IsChecked { get; set; }

		/// <summary>Set by the handler when it has filled in the parameter.</summary>
		bool Handled { get; set; }

		/// <summary>Extra data of the control that raised the command.</summary>
		object Tag { get; set; }
	}

	/// <summary>A checkable command parameter: the control passes its tag, the handler fills in the checked state.</summary>
	public class CheckableCommandParameter : ICheckableCommandParameter
	{
		/// <summary>The checked state the handler reports.</summary>
		public bool? IsChecked { get; set; }

		/// <summary>Set by the handler when it has filled in the parameter.</summary>
		public bool Handled { get; set; }

		/// <summary>Extra data of the control that raised the command.</summary>
		public object Tag { get; set; }
	}

	/// <summary>
	/// Carries a value between a control and a command handler: the control sets <see cref="Value"/>
	/// and <see cref="Action"/>, the handler may answer with <see cref="UpdatedValue"/> and
	/// <see cref="Handled"/>.
	/// </summary>
	public class ValueCommandParameter<T> : IValueCommandParameter
	{
		/// <summary>The value the control sends.</summary>
		public T Value { get; set; }

		/// <summary>The value the handler sends back.</summary>
		public T UpdatedValue { get; set; }

		/// <summary>What the control asks of the handler.</summary>
		public ValueCommandParameterAction Action { get; set; }

		/// <summary>Set by the handler when it has filled in the parameter.</summary>
		public bool Handled { get; set; }

		void IValueCommandParameter.SetChosenValue(object value, ValueCommandParameterAction action)
		{
			Value = value is T ? (T)value : default(T);
			Action = action;
			Handled = false;
		}

		object IValueCommandParameter.UpdatedValue { get { return UpdatedValue; } }
	}

	/// <summary>A value command parameter carrying an object.</summary>
	public class ObjectValueCommandParameter : ValueCommandParameter<object> { }

	/// <summary>A value command parameter carrying a brush.</summary>
	public class BrushValueCommandParameter : ValueCommandParameter<Brush> { }

	/// <summary>A value command parameter carrying a double.</summary>
	public class DoubleValueCommandParameter : ValueCommandParameter<double> { }
}
