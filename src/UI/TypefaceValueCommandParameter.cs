/*
 * Ribbon command parameter that carries a NamedTypeface value and adds nothing to its base.
 */
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
    class TypefaceValueCommandParameter : ValueCommandParameter<NamedTypeface>
    {
    }
}
