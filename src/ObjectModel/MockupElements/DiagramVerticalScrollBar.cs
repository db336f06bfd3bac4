using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	//--------------------------------------------------------------------------
	public class DiagramVerticalScrollBar : DiagramScrollBar
	//--------------------------------------------------------------------------
	{
		//----------------------------------------------------------------------
		internal DiagramVerticalScrollBar()
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		internal DiagramVerticalScrollBar(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		public DiagramVerticalScrollBar(DiagramInfo diagramInfo)
			: this (diagramInfo, true)
		//----------------------------------------------------------------------
		{
		}
	}
}
