/*
 * Horizontal separator built on DiagramSeparator; its only addition is AllowVerticalSizing
 * returning false, so its height cannot be sized while horizontal sizing stays as the base allows.
 */
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramHorizontalSeparator : DiagramSeparator
	{
		#region Constructors

		internal DiagramHorizontalSeparator()
		{
		}

		internal DiagramHorizontalSeparator(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
		}

		public DiagramHorizontalSeparator(DiagramInfo diagramInfo) 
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
