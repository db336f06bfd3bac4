/*
 * Hosts a WinForms spinner inside WPF whose Value is always held in twips, while its text shows
 * that value in DisplayUnits. DisplayUnits and NoUnitFormat are copied into the inner
 * ConverterUpDown through the host's property map. NullableValue hides or shows the text. Typed
 * text is parsed only when the spinner validates or a button is pressed, then converted back to
 * twips and clamped. When the user changes a hidden value, the inner control raises ValueUnhidden
 * and the host raises it again for its own subscribers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms.Integration;

namespace Ralbevio.LannoRex.Sketch.UI
{
	// A custom control which extends the WinForms NumericUpDown control
	// and converts values based on its DisplayUnits property
	public class MeasureUpDown : NumericUpDown
	{
		/// <summary>
		/// Twips is the default, so an unset control displays in the same unit that Value is stored
		/// in.
		/// </summary>
		public static readonly DependencyProperty DisplayUnitsProperty = DependencyProperty.Register("DisplayUnits", typeof(MeasureUnit), typeof(MeasureUpDown), new FrameworkPropertyMetadata(MeasureUnit.Twips));
		public static readonly DependencyProperty NoUnitFormatProperty = DependencyProperty.Register("NoUnitFormat", typeof(string), typeof(MeasureUpDown), new FrameworkPropertyMetadata(null));
		/// <summary>
		/// The default is true rather than null, so the value starts visible. Setting it to null
		/// hides the text, and any non-null object shows it again.
		/// </summary>
		public static DependencyProperty NullableValueProperty = DependencyProperty.Register("NullableValue", typeof(object), typeof(MeasureUpDown), new FrameworkPropertyMetadata(true, OnNullableValueChanged));


		private static void OnNullableValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MeasureUpDown measureUpDown = (MeasureUpDown)d;

			if (e.NewValue != null)
				measureUpDown.UnhideValue();
			else
				measureUpDown.HideValue();
		}

		/// <summary>
		/// Replaces the base spinner with the converting one and forwards its ValueUnhidden event.
		/// HideValue, UnhideValue and both translators cast Spinner to ConverterUpDown, so they
		/// depend on this override.
		/// </summary>
		protected override System.Windows.Forms.NumericUpDown CreateSpinner()
		{
			ConverterUpDown spinner = new ConverterUpDown();

			spinner.ValueUnhidden += spinner_ValueUnhidden;

			return spinner;
		}

		/// <summary>
		/// Each translator runs when its named WPF property changes and copies the new value into
		/// the hosted WinForms control, which keeps its own copy of each setting.
		/// </summary>
		protected override void InitializePropertyMap()
		{
			base.InitializePropertyMap();

			this.PropertyMap.Add("DisplayUnits", new PropertyTranslator(this.OnDisplayUnitsChanged));
			this.PropertyMap.Add("NoUnitFormat", new PropertyTranslator(this.OnNoUnitFormatChanged));
		}

		public MeasureUnit DisplayUnits
		{
			get { return (MeasureUnit)this.GetValue(DisplayUnitsProperty); }
			set { this.SetValue(DisplayUnitsProperty, value); }
		}

		public string NoUnitFormat
		{
			get { return (string)this.GetValue(NoUnitFormatProperty); }
			set { this.SetValue(NoUnitFormatProperty, value); }
		}

		public object NullableValue
		{
			get { return this.GetValue(NullableValueProperty); }
			set { this.SetValue(NullableValueProperty, value); }
		}

		public void HideValue()
		{
			((ConverterUpDown)this.Spinner).HideValue();
		}

		public void UnhideValue()
		{
			((ConverterUpDown)this.Spinner).UnhideValue();
		}

		private void spinner_ValueUnhidden(object sender, EventArgs e)
		{
			this.OnValueUnhidden(e);
		}

		private void OnDisplayUnitsChanged(object host, string propertyName, object value)
		{
			((ConverterUpDown)this.Spinner).DisplayUnits = (MeasureUnit)value;
		}

		private void OnNoUnitFormatChanged(object host, string propertyName, object value)
		{
			((ConverterUpDown)this.Spinner).NoUnitFormat = (string)value;
		}

		protected virtual void OnValueUnhidden(EventArgs e)
		{
			EventHandler onValueUnhidden = this.ValueUnhidden;

			if (onValueUnhidden != null)
				onValueUnhidden(this, e);
		}


		/// <summary>
		/// Keeps Value in twips and does all conversion at the text level: UpdateEditText formats
		/// Value into text, and parseEditText reads typed text back into Value.
		/// </summary>
		private class ConverterUpDown : System.Windows.Forms.NumericUpDown
		{
			/// <summary>
			/// Key into the inherited Events list under which the ValueUnhidden handlers are
			/// stored.
			/// </summary>
			private static readonly object ValueUnhiddenEvent = new object();

			/// <summary>
			/// True while UpButton or DownButton snap Value onto the increment grid, so that
			/// interim change raises no ValueChanged.
			/// </summary>
			private bool mSuppressValueChanged;

			private MeasureUnit mDisplayUnit;
			private bool mHideValue;
			private string mNoUnitFormat;

			/// <summary>
			/// Set when the user types or clicks a button. OnValueChanged uses it to tell a user
			/// change from a programmatic one before unhiding the value.
			/// </summary>
			private bool mUserEdit;


			public ConverterUpDown()
			{
				this.mUserEdit = false;
			}


			public MeasureUnit DisplayUnits
			{
				get { return mDisplayUnit; }
				set
				{
					// Rejects integers cast to MeasureUnit that are not defined members, before
					// they reach the conversion code.
					if (!Enum.IsDefined(typeof(MeasureUnit), value))
						throw new InvalidEnumArgumentException("value", (int)value, typeof(MeasureUnit));

					if (value == this.mDisplayUnit)
						return;

					this.mDisplayUnit = value;

					this.UpdateEditText();
				}
			}

			public string NoUnitFormat
			{
				get { return this.mNoUnitFormat; }
				set
				{
					if (value == this.mNoUnitFormat)
						return;

					this.mNoUnitFormat = value;

					// Only the twips display reads NoUnitFormat when parsing, so only then is the
					// text refreshed.
					if (this.mDisplayUnit == MeasureUnit.Twips)
						this.UpdateEditText();
				}
			}

			public void HideValue()
			{
				if (!this.mHideValue)
				{
					this.mHideValue = true;

					this.UpdateEditText();
				}
			}

			public void UnhideValue()
			{
				if (this.mHideValue)
				{
					this.mHideValue = false;

					this.UpdateEditText();
				}
			}

			/// <summary>
			/// Parses any pending text first. If Value is off the increment grid, it is snapped
			/// down to a multiple of Increment (within Minimum..Maximum) so the base step lands on
			/// the grid. For example, with Increment 20 and Value 50, Value becomes 40 and the step
			/// then gives 60.
			/// </summary>
			public override void UpButton()
			{
				this.ensureParsed();

				if ((this.Value % this.Increment) != 0)
				{
					try
					{
						this.mSuppressValueChanged = true;
						this.Value = Math.Max(Math.Min(this.Increment * decimal.Floor(this.Value / this.Increment), this.Maximum), this.Minimum);
					}
					finally
					{
						this.mSuppressValueChanged = false;
					}
				}

				// Marked as a user change before the step, so the OnValueChanged it triggers can
				// unhide a hidden value.
				this.mUserEdit = true;

				base.UpButton();

				this.mUserEdit = false;
			}

			/// <summary>
			/// Mirrors UpButton but snaps up with Ceiling. For example, with Increment 20 and Value
			/// 50, Value becomes 60 and the step then gives 40.
			/// </summary>
			public override void DownButton()
			{
				this.ensureParsed();

				if ((this.Value % this.Increment) != 0)
				{
					try
					{
						this.mSuppressValueChanged = true;
						this.Value = Math.Max(Math.Min(this.Increment * decimal.Ceiling(this.Value / this.Increment), this.Maximum), this.Minimum);
					}
					finally
					{
						this.mSuppressValueChanged = false;
					}
				}

				this.mUserEdit = true;

				base.DownButton();

				this.mUserEdit = false;
			}

			/// <summary>
			/// Leaving this empty lets every key through, so a unit suffix can be typed. Bad text
			/// is caught later, when parseEditText fails.
			/// </summary>
			protected override void OnTextBoxKeyPress(object source, System.Windows.Forms.KeyPressEventArgs e)
			{
				// let's do validation later
			}

			protected override void ValidateEditText()
			{
				this.UpdateEditText();
			}

			/// <summary>
			/// When parsing fails, the typed text and Value are left unchanged. ChangingText stops
			/// the base control from treating the text set here as a user edit.
			/// </summary>
			protected override void UpdateEditText()
			{
				if (this.ensureParsed())
				{
					this.ChangingText = true;

					if (this.mHideValue)
					{
						this.Text = string.Empty;

						return;
					}

					// Value stays in twips; only the shown text is converted.
					decimal value = MeasureHelper.Convert(this.Value, MeasureUnit.Twips, this.DisplayUnits);

					switch (this.DisplayUnits)
					{
						case MeasureUnit.Points:
						case MeasureUnit.Inches:
							this.Text = MeasureHelper.ToString(value, this.DisplayUnits, this.DecimalPlaces);
							break;

						// For other units, NoUnitFormat (when set) is a composite format that
						// receives the converted number as {0} and adds no unit suffix.
						default:
							if (this.mNoUnitFormat == null)
								this.Text = MeasureHelper.ToString(value, this.DisplayUnits, this.DecimalPlaces);
							else
								this.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, mNoUnitFormat, value);

							break;
					}
				}
			}

			/// <summary>
			/// The whole method is skipped while a value is being snapped. A user change to a
			/// hidden value clears both flags and raises ValueUnhidden before the normal
			/// ValueChanged.
			/// </summary>
			protected override void OnValueChanged(EventArgs e)
			{
				if (!this.mSuppressValueChanged)
				{
					if ((this.mHideValue) && (this.mUserEdit))
					{
						this.mUserEdit = false;
						this.mHideValue = false;

						this.OnValueUnhidden(EventArgs.Empty);
					}

					base.OnValueChanged(e);
				}
			}

			/// <summary>
			/// Returns false only when typed text cannot be parsed. With no pending edit there is
			/// nothing to parse, so it returns true.
			/// </summary>
			private bool ensureParsed()
			{
				if (this.UserEdit)
				{
					this.mUserEdit = true;

					bool parsed = this.parseEditText();

					this.mUserEdit = false;

					return parsed;
				}
				else
					return true;
			}


			/// <summary>
			/// UserEdit is cleared first, so the UpdateEditText call made by the Value assignment
			/// below does not parse the text again.
			/// </summary>
			private bool parseEditText()
			{
				string text = this.Text;

				this.UserEdit = false;

				MeasureUnit? enteredUnit;
				decimal value;

				// Text may carry its own unit, except when the display is twips and NoUnitFormat
				// is set. In that case the text is read as a bare number in that format.
				if ((this.DisplayUnits != MeasureUnit.Twips) || (string.IsNullOrEmpty(this.NoUnitFormat)))
				{
					if (!MeasureHelper.TryParseMeasurement(text, System.Globalization.CultureInfo.CurrentCulture, out enteredUnit, out value))
						return false;
				}
				else
				{
					if (!MeasureHelper.TryParseValue(text, this.NoUnitFormat, System.Globalization.CultureInfo.CurrentCulture, out value))
						return false;

					enteredUnit = null;
				}

				// A number typed without a unit is taken to be in DisplayUnits. It is converted to
				// twips and clamped, so anything beyond Maximum becomes Maximum.
				this.Value = Math.Min(this.Maximum, Math.Max(this.Minimum,
					MeasureHelper.Convert(value, enteredUnit ?? this.DisplayUnits, MeasureUnit.Twips)));

				return true;
			}

			protected virtual void OnValueUnhidden(EventArgs e)
			{
				EventHandler onValueUnhidden = (EventHandler)this.Events[ValueUnhiddenEvent];

				if (onValueUnhidden != null)
					onValueUnhidden(this, e);
			}

			public event EventHandler ValueUnhidden
			{
				add { this.Events.AddHandler(ValueUnhiddenEvent, value); }
				remove { this.Events.RemoveHandler(ValueUnhiddenEvent, value); }
			}
		}

		/// <summary>
		/// Raised again from the inner spinner's event, with this control as the sender.
		/// </summary>
		public event EventHandler ValueUnhidden;
	}
}
