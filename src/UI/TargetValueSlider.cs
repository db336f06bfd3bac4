/*
 * Slider whose small and large steps stop on TargetValue when a step would jump over it.
 */
using System;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	class TargetValueSlider : Slider
	{
		public Double TargetValue
		{
			get;
			set;
		}

		protected override void OnIncreaseSmall()
		{
			// With Value 8, SmallChange 5 and TargetValue 10, the step to 13 would pass 10, so
			// Value becomes 10; from 10 itself the normal step applies.
			if (Value < TargetValue && Value + SmallChange > TargetValue)
			{
				Value = TargetValue;
			}
			else
			{
				base.OnIncreaseSmall();
			}
		}

		protected override void OnIncreaseLarge()
		{
			if (Value < TargetValue && Value + LargeChange > TargetValue)
			{
				Value = TargetValue;
			}
			else
			{
				base.OnIncreaseLarge();
			}
		}

		protected override void OnDecreaseSmall()
		{
			if (Value > TargetValue && Value - SmallChange < TargetValue)
			{
				Value = TargetValue;
			}
			else
			{
				base.OnDecreaseSmall();
			}
		}

		protected override void OnDecreaseLarge()
		{
			if (Value > TargetValue && Value - LargeChange < TargetValue)
			{
				Value = TargetValue;
			}
			else
			{
				base.OnDecreaseLarge();
			}
		}
	}
}
