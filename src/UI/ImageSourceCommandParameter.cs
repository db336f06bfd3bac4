/*
 * Ribbon command parameter carrying an image source; it adds nothing to its generic base.
 */
using System.Windows;
using System.Windows.Media;

using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class ImageSourceCommandParameter : ValueCommandParameter<ImageSource>
	{
	}
}
