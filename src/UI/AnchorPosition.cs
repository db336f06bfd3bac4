/*
 * The side of an item a linking port sits on.
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// The side of an item a linking port is anchored to.
	/// </summary>
	internal enum AnchorPosition
	{
		Top,
		Right,
		Bottom,
		Left
	}
}
