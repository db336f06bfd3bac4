/*
 * Label preset to look like a link, with underlined blue content; otherwise it behaves as
 * DiagramLabel.
 */
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public sealed class DiagramHyperlink : DiagramLabel
	{
		#region Constructors

		internal DiagramHyperlink()
		{
		}

		internal DiagramHyperlink(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			// Runs after the label constructor, so these values override its defaults.
			FontStyles = FontStyles.Underline;
			ContentColor = Colors.Blue;
		}
		
		public DiagramHyperlink(DiagramInfo diagramInfo) 
			: this(diagramInfo, true)
		{
		}

		#endregion

	}
}
