// Stands in for the Actipro WPF editors (ActiproSoftware.Windows.Controls.Editors and its Parts and
// Primitives namespaces): the numeric edit box, its part group and part. Only what src/ uses; the
// boxes hold their value and report its change, convert text through their StringValueConverter and
// refuse typed values outside Minimum..Maximum; the visuals are plain.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Editors.Parts.Primitives;

namespace ActiproSoftware.Windows.Controls.Editors.Primitives
{
	/// <summary>Converts values of <typeparamref name="T"/> to and from text.</summary>
	public interface IStringValueConverter<T>
	{
		/// <summary>Whether <paramref name="text"/> can be converted to a value.</summary>
		bool CanConvertFromString(string text);

		/// <summary>Whether <paramref name="value"/> can be converted to text.</summary>
		bool CanConvertToString(T value);

		/// <summary>Converts <paramref name="text"/> to a value.</summary>
		T ConvertFromString(string text);

		/// <summary>Converts <paramref name="value"/> to text.</summary>
		string ConvertToString(T value);
	}

	/// <summary>How spinning behaves at the ends of the range.</summary>
	public enum SpinBehavior
	{
		/// <summary>No special behaviour.</summary>
		None,
	}

	/// <summary>Text conversion shared by the edit box, part group and part stand-ins.</summary>
	internal static class ValueText
	{
		/// <summary>Parses <paramref name="text"/> as <typeparamref name="T"/> in the current culture.</summary>
		public static bool TryParse<T>(string text, out T value)
		{
			value = default(T);
			if (string.IsNullOrWhiteSpace(text)) return false;
			try
			{
				value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.CurrentCulture, text.Trim());
				return true;
			}
			catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex.InnerException is FormatException || ex.InnerException is OverflowException)
			{
				return false;
			}
		}

		/// <summary>Formats <paramref name="value"/> in the current culture.</summary>
		public static string ToText<T>(T value)
		{
			return value == null ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}

	/// <summary>Keeps a property of one object in step with a property of another.</summary>
	public static class SyncBinding
	{
		/// <summary>Binds <paramref name="targetProperty"/> of <paramref name="target"/> two-way to <paramref name="sourceProperty"/> of <paramref name="source"/>.</summary>
		public static void CreateBinding(DependencyObject source, DependencyProperty sourceProperty, DependencyObject target, DependencyProperty targetProperty, UpdateSourceTrigger trigger)
		{
			Binding binding = new Binding();
			binding.Source = source;
			binding.Path = new PropertyPath(sourceProperty);
			binding.Mode = BindingMode.TwoWay;
			binding.UpdateSourceTrigger = trigger;
			BindingOperations.SetBinding(target, targetProperty, binding);
		}
	}

	/// <summary>An edit box for values of <typeparamref name="T"/>.</summary>
	public class TypeSpecificEditBoxBase<T> : Control
	{
		/// <summary>Identifies <see cref="Value"/>.</summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(TypeSpecificEditBoxBase<T>),
			new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onValueChanged));

		/// <summary>Identifies the initial value used when editing starts from no value.</summary>
		public static readonly DependencyProperty InitialValueProperty = DependencyProperty.Register("InitialValue", typeof(T), typeof(TypeSpecificEditBoxBase<T>),
			new FrameworkPropertyMetadata(default(T)));

		/// <summary>Identifies the <see cref="ValueChanged"/> routed event.</summary>
		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
			typeof(EventHandler<PropertyChangedRoutedEventArgs<T>>), typeof(TypeSpecificEditBoxBase<T>));

		/// <summary>Raised when <see cref="Value"/> changes.</summary>
		public event EventHandler<PropertyChangedRoutedEventArgs<T>> ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		/// <summary>
		/// The text box the stand-in edits the value in. It has no menu of its own (null, not unset,
		/// which would give the default one), so a right-click reaches the box's host.
		/// </summary>
		private readonly System.Windows.Controls.TextBox mText = new System.Windows.Controls.TextBox { MinWidth = 40, ContextMenu = null };

		static TypeSpecificEditBoxBase()
		{
			TemplateProperty.OverrideMetadata(typeof(TypeSpecificEditBoxBase<T>), new FrameworkPropertyMetadata(global::ActiproSoftware.Windows.Controls.Ribbon.StandInTemplates.Presenter(typeof(TypeSpecificEditBoxBase<T>), "Editor")));
		}

		/// <summary>Creates an edit box without a value.</summary>
		public TypeSpecificEditBoxBase()
		{
			AddLogicalChild(mText);
			mText.LostKeyboardFocus += (s, e) => commitText();
			mText.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Enter) commitText(); };
			Loaded += (s, e) => mText.Text = ConvertToString(Value);
		}

		/// <summary>The element shown by the template.</summary>
		public object Editor { get { return mText; } }

		/// <inheritdoc/>
		protected override System.Collections.IEnumerator LogicalChildren
		{
			get { return new object[] { mText }.GetEnumerator(); }
		}

		/// <summary>
		/// Takes the typed value unless it lies outside <see cref="Minimum"/> to <see cref="Maximum"/>, then shows the value;
		/// text left as shown commits nothing, and a number too large to convert is taken as unreadable text.
		/// </summary>
		private void commitText()
		{
			if (mText.Text == (ConvertToString(Value) ?? "")) return;
			T value;
			try { value = ConvertFromString(mText.Text); }
			catch (OverflowException) { value = default(T); }
			System.Collections.Generic.Comparer<T> comparer = System.Collections.Generic.Comparer<T>.Default;
			if (value == null || ((Minimum == null || comparer.Compare(value, Minimum) >= 0) && (Maximum == null || comparer.Compare(value, Maximum) <= 0))) Value = value;
			mText.Text = ConvertToString(Value);
		}

		/// <summary>The value.</summary>
		public T Value
		{
			get { return (T)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>The smallest value that may be typed; none when null.</summary>
		public T Minimum { get; set; }

		/// <summary>The largest value that may be typed; none when null.</summary>
		public T Maximum { get; set; }

		/// <summary>The spin step.</summary>
		public T StepValue { get; set; }

		/// <summary>The display format.</summary>
		public string Format { get; set; }

		/// <summary>Shown when there is no value.</summary>
		public object NullContent { get; set; }

		/// <summary>Visibility of the check box.</summary>
		public Visibility CheckBoxVisibility { get; set; }

		/// <summary>Visibility of the spinner.</summary>
		public Visibility SpinnerVisibility { get; set; }

		/// <summary>How spinning behaves.</summary>
		public SpinBehavior SpinBehavior { get; set; }

		/// <summary>Converts values to and from text.</summary>
		public IStringValueConverter<T> StringValueConverter { get; set; }

		private static void onValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TypeSpecificEditBoxBase<T> box = (TypeSpecificEditBoxBase<T>)d;
			if (box.IsLoaded) box.mText.Text = box.ConvertToString((T)e.NewValue);
			box.OnValueChanged(new PropertyChangedRoutedEventArgs<T>(ValueChangedEvent, (T)e.OldValue, (T)e.NewValue));
		}

		/// <summary>Called when <see cref="Value"/> changes; raises <see cref="ValueChanged"/>.</summary>
		protected virtual void OnValueChanged(PropertyChangedRoutedEventArgs<T> e)
		{
			RaiseEvent(e);
		}

		/// <summary>Parses <paramref name="text"/> into a value, through <see cref="StringValueConverter"/> when there is one.</summary>
		protected virtual T ConvertFromString(string text)
		{
			IStringValueConverter<T> converter = StringValueConverter;
			if (converter != null) return converter.CanConvertFromString(text) ? converter.ConvertFromString(text) : default(T);
			T value;
			return ValueText.TryParse(text, out value) ? value : default(T);
		}

		/// <summary>Formats <paramref name="value"/> as text, through <see cref="StringValueConverter"/> when there is one; no value gives no text.</summary>
		protected virtual string ConvertToString(T value)
		{
			IStringValueConverter<T> converter = StringValueConverter;
			return value != null && converter != null && converter.CanConvertToString(value) ? converter.ConvertToString(value) : ValueText.ToText(value);
		}

		/// <summary>Adds the parts the box shows.</summary>
		protected virtual void GenerateDefaultItems(SlottedItemCollection defaultItems) { }
	}
}

namespace ActiproSoftware.Windows.Controls.Editors
{
	/// <summary>An edit box for nullable doubles.</summary>
	public class DoubleEditBox : Primitives.TypeSpecificEditBoxBase<double?>
	{
		/// <summary>Whether NaN is accepted.</summary>
		public bool AllowNaN { get; set; }

		/// <summary>Whether infinities are accepted.</summary>
		public bool AllowInfinity { get; set; }

		/// <summary>Adds the double part group.</summary>
		protected override void GenerateDefaultItems(SlottedItemCollection defaultItems)
		{
			Parts.DoublePartGroup group = new Parts.DoublePartGroup();
			group.ParentEditBox = this;
			Primitives.SyncBinding.CreateBinding(this, InitialValueProperty, group, TypeSpecificPartGroupBase<double?>.InitialValueProperty, UpdateSourceTrigger.PropertyChanged);
			Primitives.SyncBinding.CreateBinding(this, ValueProperty, group, TypeSpecificPartGroupBase<double?>.ValueProperty, UpdateSourceTrigger.PropertyChanged);
			defaultItems.Add(group);
		}
	}
}

namespace ActiproSoftware.Windows.Controls.Editors.Parts.Primitives
{
	/// <summary>Something that can be stepped up and down.</summary>
	public interface ISpinnable
	{
		/// <summary>Whether a step down is possible.</summary>
		bool CanDecrement { get; }
		/// <summary>Whether a step up is possible.</summary>
		bool CanIncrement { get; }
		/// <summary>Steps down.</summary>
		void Decrement();
		/// <summary>Steps up.</summary>
		void Increment();
	}

	/// <summary>The items an edit box or part group shows.</summary>
	public class SlottedItemCollection : Collection<object> { }

	/// <summary>A group of parts editing one value of <typeparamref name="T"/>.</summary>
	public class TypeSpecificPartGroupBase<T> : Control
	{
		/// <summary>Identifies the value.</summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(TypeSpecificPartGroupBase<T>),
			new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>Identifies the initial value.</summary>
		public static readonly DependencyProperty InitialValueProperty = DependencyProperty.Register("InitialValue", typeof(T), typeof(TypeSpecificPartGroupBase<T>),
			new FrameworkPropertyMetadata(default(T)));

		/// <summary>The edit box the group belongs to.</summary>
		public Control ParentEditBox { get; set; }

		/// <summary>Parses <paramref name="text"/> into a value.</summary>
		protected virtual T ConvertFromString(string text)
		{
			T value;
			return Editors.Primitives.ValueText.TryParse(text, out value) ? value : default(T);
		}

		/// <summary>Formats <paramref name="value"/> as text.</summary>
		protected virtual string ConvertToString(T value)
		{
			return Editors.Primitives.ValueText.ToText(value);
		}

		/// <summary>Adds the parts of the group.</summary>
		protected virtual void GenerateDefaultItems(SlottedItemCollection defaultItems) { }
	}

	/// <summary>One editable part holding a value of <typeparamref name="T"/>.</summary>
	public class TypeSpecificPartBase<T> : Control
	{
		/// <summary>Identifies the value.</summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(TypeSpecificPartBase<T>),
			new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>Identifies the initial value.</summary>
		public static readonly DependencyProperty InitialValueProperty = DependencyProperty.Register("InitialValue", typeof(T), typeof(TypeSpecificPartBase<T>),
			new FrameworkPropertyMetadata(default(T)));

		/// <summary>The group the part belongs to.</summary>
		public TypeSpecificPartGroupBase<T> ParentGroup { get; set; }

		/// <summary>Characters that move focus to the next part.</summary>
		public string MoveFocusCharacters { get; set; }

		/// <summary>Whether a step down is possible (the stand-in does not spin).</summary>
		public bool CanDecrement { get { return false; } }

		/// <summary>Whether a step up is possible (the stand-in does not spin).</summary>
		public bool CanIncrement { get { return false; } }

		/// <summary>Steps down (the stand-in does not spin).</summary>
		public void Decrement() { }

		/// <summary>Steps up (the stand-in does not spin).</summary>
		public void Increment() { }

		/// <summary>Formats <paramref name="value"/> for display.</summary>
		protected virtual string GetString(T value)
		{
			return Editors.Primitives.ValueText.ToText(value);
		}

		/// <summary>Parses typed text; false when it is not a value.</summary>
		protected virtual bool TryGetEffectiveValue(string stringValue, out T value)
		{
			return Editors.Primitives.ValueText.TryParse(stringValue, out value);
		}
	}
}

namespace ActiproSoftware.Windows.Controls.Editors.Parts
{
	/// <summary>A part editing a nullable double.</summary>
	public class DoublePart : Primitives.TypeSpecificPartBase<double?> { }

	/// <summary>A part group editing a nullable double.</summary>
	public class DoublePartGroup : Primitives.TypeSpecificPartGroupBase<double?> { }
}
