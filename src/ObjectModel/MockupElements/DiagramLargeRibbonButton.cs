/*
 * A ribbon button mockup that adds nothing to DiagramRibbonButton. Its constructors pass straight
 * through, so it takes that class's defaults, properties and serialization.
 */
using System.Windows;
using Northwoods.GoXam;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramLargeRibbonButton : DiagramRibbonButton
	{
		internal DiagramLargeRibbonButton()
		{ }

		internal DiagramLargeRibbonButton(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{ }

		public DiagramLargeRibbonButton(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{ }
	}
}
