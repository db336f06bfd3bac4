/*
 * Ribbon command parameter that carries a nullable double (an empty edit box gives null).
 */
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A command parameter whose value is a double or null.
	/// </summary>
	internal class NullableDoubleValueCommandParameter : ValueCommandParameter<double?>
	{
	}
}
