/*
 * Abstract base for separator lines: a bordered item that starts with a solid border style and
 * supports neither text nor content alignment.
 */
using System.Drawing;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public abstract class DiagramSeparator : DiagramBorderedItem
	{

		#region Constructors

		internal DiagramSeparator()
		{
		}

		internal DiagramSeparator(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			// Set only for items created through the diagram constructor.
			BorderStyle = LineStyle.Solid;
		}

        #endregion

        #region Public Properties

        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                return 0;
            }
        }

        public override TextSupportModes TextSupport
        {
            get
            {
                return TextSupportModes.None;
            }
        }
        #endregion



    }
}
