/*
 * Wraps a ShapePaletteItemInfo as an Actipro ribbon command parameter.
 */
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class ShapePaletteItemInfoCommandParameter : ValueCommandParameter<ShapePaletteItemInfo>
	{
	}
}
