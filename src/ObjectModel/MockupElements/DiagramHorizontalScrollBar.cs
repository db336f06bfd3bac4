/*
 * Horizontal scroll bar with no behaviour of its own; its colors, defaults and saving come from
 * DiagramScrollBar.
 */
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramHorizontalScrollBar : DiagramScrollBar
	{
		#region Constructors

		internal DiagramHorizontalScrollBar()
		{
		}

		internal DiagramHorizontalScrollBar(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
		}
		
		public DiagramHorizontalScrollBar(DiagramInfo diagramInfo) 
			: this(diagramInfo, true)
		{
		}

		#endregion
	}
}
