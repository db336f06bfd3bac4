/*
 * Declares the tab control as a distinct element type over the tabbed-parent base. It adds no
 * state or defaults, and each constructor only forwards to the base.
 */
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A tab control element on a diagram.
	/// </summary>
	public class DiagramTabControl: DiagramTabbedParent
	{
		

        #region Constructor

        internal DiagramTabControl()
        {
        }
        internal DiagramTabControl(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
		}
        /// <summary>
        /// Creates a new instance of the DiagramTabControl class
		/// </summary>
		public DiagramTabControl(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		
	}
}
