/*
 * Wraps a Windows Forms spinner that shows and edits its value as a percentage, such as 0.125
 * shown as 12.5 % with one decimal place, and that can blank its text without changing the value.
 * The NullableValue property drives hiding: null hides the value, and anything else unhides it.
 * Typed text is parsed on demand with the percent symbol stripped and the number divided by 100,
 * and the spin buttons first snap an off-step value to the step grid. When the user changes a
 * hidden value, the inner spinner clears its hidden state and raises ValueUnhidden, which the
 * outer control raises again.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// A WindowsFormsHost wrapper for the WinForms PercentUpDown control
    /// </summary>
    public class PercentUpDown : NumericUpDown
    {
        public PercentUpDown() : base()
        {
            // empty
        }

        public static DependencyProperty NullableValueProperty = DependencyProperty.Register("NullableValue", typeof(object), typeof(PercentUpDown), new FrameworkPropertyMetadata(true, OnNullableValueChanged));

        /// <summary>
        /// Called on each change of NullableValue; it only toggles whether the text is shown and
        /// never writes the numeric value.
        /// </summary>
        private static void OnNullableValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PercentUpDown control = (PercentUpDown)d;
            if (e.NewValue != null)
                control.UnhideValue();
            else
                control.HideValue();
        }

        /// <summary>
        /// Subscribes to the inner spinner's ValueUnhidden when the spinner is created, so user
        /// edits that unhide the value reach listeners of the outer control.
        /// </summary>
        protected override System.Windows.Forms.NumericUpDown CreateSpinner()
        {
            PercentFormatUpDown spinner = new PercentFormatUpDown();
            spinner.ValueUnhidden += new EventHandler(spinner_ValueUnhidden);
            
            return spinner;
        }

        protected override void InitializePropertyMap()
        {
            base.InitializePropertyMap();
        }

        /// <summary>
        /// HideValue and UnhideValue expect Spinner to be the PercentFormatUpDown built by
        /// CreateSpinner; any other spinner type would make the cast throw.
        /// </summary>
        public void HideValue()
        {
            ((PercentFormatUpDown)Spinner).HideValue();
        }

        public void UnhideValue()
        {
            ((PercentFormatUpDown)Spinner).UnhideValue();
        }

        private void spinner_ValueUnhidden(object sender, EventArgs e)
        {
            OnValueUnhidden(e);
        }

        private class PercentFormatUpDown : System.Windows.Forms.NumericUpDown
        {
            /// <summary>
            /// Set while UpButton and DownButton snap the value, so that intermediate change raises
            /// no ValueChanged.
            /// </summary>
            private bool mSuppressValueChanged;
            /// <summary>
            /// When true, UpdateEditText shows empty text although Value keeps its number.
            /// </summary>
            private bool mHideValue;
            /// <summary>
            /// Marks that the latest change came from typing or the spin buttons; OnValueChanged
            /// uses it to unhide only on user changes.
            /// </summary>
            private bool mUserEdit;

            public PercentFormatUpDown() : base() 
            {
                this.mUserEdit = false;
            }

            /// <summary>
            /// Does nothing when already hidden; otherwise the text is refreshed at once to empty.
            /// </summary>
            public void HideValue()
            {
                if (!this.mHideValue)
                {
                    this.mHideValue = true;
                    UpdateEditText();
                }
            }

            public void UnhideValue()
            {
                if (this.mHideValue)
                {
                    this.mHideValue = false;
                    UpdateEditText();
                }
            }
            
            /// <summary>
            /// With Increment 0.05 and Value 0.12, the value is not a multiple, so it is first set
            /// to 0.05 × floor(2.4) = 0.10, and the base step then gives 0.15 instead of 0.17; the
            /// snapped value is clamped to Minimum and Maximum.
            /// </summary>
            public override void UpButton()
            {
                // Parses any pending typed text first, so the step starts from what the user typed
                // rather than from the old value.
                ensureParsed();

                // If the value is not multiple of Increment, coerce it to Increment * floor(Value / Increment)
                if (Value % Increment != 0)
                {
                    try
                    {
                        this.mSuppressValueChanged = true;
                        Value = Math.Max(Math.Min(Increment * Math.Floor(Value / Increment), Maximum), Minimum);
                    }
                    finally
                    {
                        this.mSuppressValueChanged = false;
                    }
                }

                this.mUserEdit = true;
                base.UpButton();
                this.mUserEdit = false;
            }

            /// <summary>
            /// Mirrors UpButton but rounds up: Value 0.12 with Increment 0.05 snaps to 0.15 and
            /// then steps down to 0.10.
            /// </summary>
            public override void DownButton()
            {
                ensureParsed();

                // If the value is not multiple of Increment, coerce it to Increment * ceiling(Value / Increment)
                if (Value % Increment != 0)
                {
                    try
                    {
                        this.mSuppressValueChanged = true;
                        Value = Math.Max(Math.Min(Increment * Math.Ceiling(Value / Increment), Maximum), Minimum);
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
            /// Leaving out the base call lets every key, including letters, into the text; text
            /// that later fails to parse leaves Value unchanged.
            /// </summary>
            protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
            {
                // Accept any key, including the percent symbol
            }

            protected override void ValidateEditText()
            {
                // This override default NumericUpDown behavior which
                // resets the value unconditionally
                UpdateEditText();
            }

            /// <summary>
            /// When pending typed text fails to parse, the text is left as typed; otherwise it is
            /// rewritten from Value, so 0.125 with DecimalPlaces 1 is formatted with P1 as 12.5
            /// followed by the culture's percent symbol.
            /// </summary>
            protected override void UpdateEditText()
            {
                if (this.ensureParsed())
                {
                    // Marks the coming text change as made by code, so it is not taken as a user
                    // edit.
                    this.ChangingText = true;
                    if (this.mHideValue)
                        this.Text = String.Empty;
                    else
                        this.Text = String.Format("{0:P" + this.DecimalPlaces + "}", this.Value);
                }
            }

            protected override void OnValueChanged(EventArgs e)
            {
                if (!this.mSuppressValueChanged)
                {
                    // A user change to a hidden value clears both flags and raises ValueUnhidden
                    // before the ordinary ValueChanged, so listeners learn first that the value is
                    // visible again.
                    if (this.mHideValue && this.mUserEdit)
                    {
                        this.mUserEdit = false;
                        this.mHideValue = false;

                        OnValueUnhidden(EventArgs.Empty);
                    }
                    base.OnValueChanged(e);
                }
            }

            /// <summary>
            /// Returns false only when typed text was pending and failed to parse; with no pending
            /// edit it reports success without parsing.
            /// </summary>
            private bool ensureParsed()
            {
                if (UserEdit)
                {
                    this.mUserEdit = true;
                    bool parsed = parseEditText();
                    this.mUserEdit = false;
                    return parsed;
                }
                else
                    return true;
            }

            private bool parseEditText()
            {
                string editText = this.Text;
                // Strips the current culture's percent symbol so that both 12.5 and 12.5 % parse;
                // the result is then divided by 100 and clamped, so 250 with Maximum 1 becomes 1.
                editText = editText.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, "");
                // UserEdit is cleared before parsing, so a failed parse is not retried until the
                // user types again.
                this.UserEdit = false;
                Decimal result;
                bool success = Decimal.TryParse(editText, System.Globalization.NumberStyles.Any,
                                                System.Globalization.CultureInfo.CurrentCulture, out result);
                if (success)
                    this.Value = Math.Min(this.Maximum, Math.Max(this.Minimum, result / 100M));
                return success;
            }
            
            /// <summary>
            /// ValueUnhidden is stored in the control's Events list under this key object rather
            /// than in a delegate field.
            /// </summary>
            private static readonly object ValueUnhiddenEvent = new object();
            public event EventHandler ValueUnhidden
            {
                add { Events.AddHandler(ValueUnhiddenEvent, value); }
                remove { Events.RemoveHandler(ValueUnhiddenEvent, value); }
            }
            protected virtual void OnValueUnhidden(EventArgs e)
            {
                EventHandler handler = (EventHandler)(Events[ValueUnhiddenEvent]);
                if (handler != null) handler(this, e);
            }
        }

        public event EventHandler ValueUnhidden;

        protected virtual void OnValueUnhidden(EventArgs e)
        {
            EventHandler handler = ValueUnhidden;
            if (handler != null) handler(this, e);
        }
    }
}
