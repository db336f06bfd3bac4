/*
 * Defines a small ribbon button as a plain subtype of the ribbon button. Every constructor only
 * forwards to the base, so all state, defaults and saving come from DiagramRibbonButton.
 */
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// A small ribbon button on a diagram
    /// </summary>
    public class DiagramSmallRibbonButton : DiagramRibbonButton
    {
        #region Constructor

        internal DiagramSmallRibbonButton()
        {
        }
        internal DiagramSmallRibbonButton(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
        }
        /// <summary>
        /// Creates a new instance of the DiagramSmallRibbonButton class
        /// </summary>
        public DiagramSmallRibbonButton(DiagramInfo diagramInfo)
            : this(diagramInfo, true)
        {

        }

        #endregion
    }
}
