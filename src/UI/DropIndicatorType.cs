/*
 * How a drop position in a list is shown: no indicator, over an item, or between two items.
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// The kind of drop indicator a list shows.
	/// </summary>
	internal enum DropIndicatorType
	{
		None,
		Over,
		Between
	}
}
