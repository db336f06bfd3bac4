using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	//--------------------------------------------------------------------------
	public class DiagramVerticalSplitter : DiagramSplitter
	//--------------------------------------------------------------------------
	{
		//----------------------------------------------------------------------
		internal DiagramVerticalSplitter()
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		internal DiagramVerticalSplitter(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		public DiagramVerticalSplitter(DiagramInfo diagramInfo)
			: this (diagramInfo, true)
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		public override bool AllowHorizontalSizing
		//----------------------------------------------------------------------
		{
			// No horizontal sizing allowed
			get { return false; }
		}
	}
}
