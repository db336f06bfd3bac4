/*
 * Hosts a WinForms NumericUpDown spinner in WPF. Value is a bindable dependency property kept in
 * step with the spinner in both directions; subclasses supply their own spinner through
 * CreateSpinner and map more properties in InitializePropertyMap.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A WindowsFormsHost wrapper for a WinForms NumericUpDown.
	/// </summary>
	public class NumericUpDown : WindowsFormsHost
	{
		/// <summary>
		/// The value shown by the spinner; binds two-way by default.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
			new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		private System.Windows.Forms.NumericUpDown mSpinner;

		public NumericUpDown()
		{
			mSpinner = CreateSpinner();
			// The WinForms default range is 0..100, too small for sizes in twips.
			mSpinner.Maximum = int.MaxValue;
			mSpinner.ValueChanged += spinner_ValueChanged;
			Child = mSpinner;
			InitializePropertyMap();
		}

		/// <summary>
		/// The hosted spinner.
		/// </summary>
		public System.Windows.Forms.NumericUpDown Spinner
		{
			get { return mSpinner; }
		}

		/// <summary>
		/// The spinner's value.
		/// </summary>
		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// The value the spinner holds right now, read from and written to the spinner directly.
		/// </summary>
		public decimal CurrentValue
		{
			get { return mSpinner.Value; }
			set { mSpinner.Value = Math.Min(mSpinner.Maximum, Math.Max(mSpinner.Minimum, value)); }
		}

		/// <summary>
		/// The number of decimal places the spinner shows.
		/// </summary>
		public int DecimalPlaces
		{
			get { return mSpinner.DecimalPlaces; }
			set { mSpinner.DecimalPlaces = value; }
		}

		/// <summary>
		/// Creates the hosted spinner; called once from the constructor.
		/// </summary>
		protected virtual System.Windows.Forms.NumericUpDown CreateSpinner()
		{
			return new System.Windows.Forms.NumericUpDown();
		}

		/// <summary>
		/// Maps WPF properties to the spinner; overrides call the base first.
		/// </summary>
		protected virtual void InitializePropertyMap()
		{
			PropertyMap.Add("Value", new PropertyTranslator(onValueChanged));
		}

		private void onValueChanged(object host, string propertyName, object value)
		{
			decimal newValue = Math.Min(mSpinner.Maximum, Math.Max(mSpinner.Minimum, (decimal)value));
			if (mSpinner.Value != newValue)
				mSpinner.Value = newValue;
		}

		private void spinner_ValueChanged(object sender, EventArgs e)
		{
			if (Value != mSpinner.Value)
				SetCurrentValue(ValueProperty, mSpinner.Value);
		}
	}
}
