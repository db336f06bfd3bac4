/*
 * Horizontal splitter built on DiagramSplitter; it only switches off vertical sizing and leaves
 * the border color and saving to the base class.
 */
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramHorizontalSplitter : DiagramSplitter
	{
		#region Constructors

		internal DiagramHorizontalSplitter()
		{
		}

		internal DiagramHorizontalSplitter(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
		}

		public DiagramHorizontalSplitter(DiagramInfo diagramInfo) 
			: this(diagramInfo, true)
		{
		}

		#endregion

		#region Public Properties

		public override bool AllowVerticalSizing
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
}
