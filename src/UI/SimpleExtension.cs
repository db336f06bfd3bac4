/*
 * Markup extensions that return the fixed value given to their constructor and ignore the service
 * provider; DoubleExtension supplies a double this way.
 */
using System;
using System.Windows.Markup;

namespace Ralbevio.LannoRex.Sketch.UI
{
	public abstract class SimpleExtension<T> : MarkupExtension
	{
		private T mValue;

		protected SimpleExtension(T value)
		{
			mValue = value;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return mValue;
		}
	}

	public class DoubleExtension : SimpleExtension<double>
	{
		public DoubleExtension(double value)
			: base(value)
		{
		}
	}
}
