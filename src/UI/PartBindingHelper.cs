/*
 * Clears a GoXam PartBinding by setting its Part and Data properties to null through their
 * non-public setters, which are found by reflection and cached in static fields on first use; a
 * null binding is ignored.
 */
using System;
using System.Reflection;
using static Northwoods.GoXam.PartManager;

namespace Ralbevio.LannoRex.Sketch.UI {
	internal static class PartBindingHelper {
		private static MethodInfo mPartSetter = null;
		private static MethodInfo mDataSetter = null;

		public static void ClearPartBinding(PartBinding binding) {
			if (binding != null) {
				// obtain the non-public setter methods for these properties and cache them
				if (PartBindingHelper.mPartSetter == null) {
					PartBindingHelper.mPartSetter = typeof(PartBinding).GetProperty("Part", BindingFlags.Public | BindingFlags.Instance).GetSetMethod(true);
				}
				// A property without any setter leaves its cache null, so the lookup repeats on
				// the next call and that property is skipped.
				if (PartBindingHelper.mDataSetter == null) {
					PartBindingHelper.mDataSetter = typeof(PartBinding).GetProperty("Data", BindingFlags.Public | BindingFlags.Instance).GetSetMethod(true);
				}

				if (PartBindingHelper.mPartSetter != null) {
					PartBindingHelper.mPartSetter.Invoke(binding, new Object[] { null });
				}
				if (PartBindingHelper.mDataSetter != null) {
					PartBindingHelper.mDataSetter.Invoke(binding, new Object[] { null });
				}
			}
		}
	}
}
