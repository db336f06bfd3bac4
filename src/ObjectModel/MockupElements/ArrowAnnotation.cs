/*
 * A connector line restyled as an annotation arrow. Instances created for a diagram get a thick
 * red stroke and a bold 14-point label; all other behaviour and saved data come from DiagramLine.
 */
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using Northwoods.GoXam;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class ArrowAnnotation : DiagramLine
	{
		public ArrowAnnotation()
		{
		}
		public ArrowAnnotation(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			this.FontSize = 14.0;
			this.FontStyles = FontStyles.Bold;
			this.Thickness = 6.0;
			this.Color = Colors.Red;
		}
		public ArrowAnnotation(DiagramInfo diagramInfo): this (diagramInfo, true)
		{ }
	}
}
