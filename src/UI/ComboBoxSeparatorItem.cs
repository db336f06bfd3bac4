/*
 * A header row between groups of entries in a combo box list (e.g. "Recent fonts").
 */
namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A separator entry with a header text.
	/// </summary>
	public class ComboBoxSeparatorItem
	{
		/// <summary>The header text.</summary>
		public string Text { get; set; }
	}
}
