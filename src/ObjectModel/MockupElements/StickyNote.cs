/*
 * A diagram element used as a note. It is always 150 by 150, and when created for a diagram it is
 * labelled "Note" in bold 14-point text.
 */
using System.Windows;
using Northwoods.GoXam;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class StickyNote : DiagramUIElement
	{
		#region Ctors
		/// <summary>
		/// Sets only the size; the font and text stay at the base defaults.
		/// </summary>
		public StickyNote()
		{
			this.Width = 150;
			this.Height = 150;
		}
		internal StickyNote(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			this.FontSize = 14;
			this.FontStyles = FontStyles.Bold;
			this.Width = 150;
			this.Height = 150;
			this.Text = "Note";
		}
		public StickyNote(DiagramInfo diagramInfo) : this(diagramInfo, true)
		{ }
		#endregion
	}
}
