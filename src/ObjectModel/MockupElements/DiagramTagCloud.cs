/*
 * Declares the tag cloud element, which keeps only what its base class holds and differs from it
 * only in offering no content alignment.
 */
using System.Drawing;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A tag cloud element on a diagram.
	/// </summary>
	public class DiagramTagCloud: DiagramUIElement
	{
		
        #region Constructor

        internal DiagramTagCloud()
        {
        }
        internal DiagramTagCloud(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
		}
        /// <summary>
        /// Creates a new instance of the DiagramTagCloud class
		/// </summary>
		public DiagramTagCloud(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion


        #region DiagramItem overrides



        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // default(ContentAlignment) is zero and matches no named alignment, so no text
                // position can be chosen.
                return  default(ContentAlignment);
            }
        }
        #endregion

    }
}
