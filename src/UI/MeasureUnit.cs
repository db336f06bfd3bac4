/*
 * The units a measurement is shown in; values are stored in twips (1440 per inch, 20 per point).
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A unit of length for display and entry.
	/// </summary>
	public enum MeasureUnit
	{
		Twips,
		Points,
		Inches
	}
}
