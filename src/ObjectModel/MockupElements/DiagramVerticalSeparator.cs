using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	//--------------------------------------------------------------------------
	public class DiagramVerticalSeparator : DiagramSeparator
	//--------------------------------------------------------------------------
	{
		//----------------------------------------------------------------------
		internal DiagramVerticalSeparator()
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		internal DiagramVerticalSeparator(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		//----------------------------------------------------------------------
		{
		}

		//----------------------------------------------------------------------
		public DiagramVerticalSeparator(DiagramInfo diagramInfo)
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
