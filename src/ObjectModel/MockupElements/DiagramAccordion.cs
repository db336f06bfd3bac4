/*
 * Models an accordion element, a tabbed container whose SelectedTabIndex doubles as the selected
 * list item. On top of the tabbed container's settings it adds a secondary color and a scroll-bar
 * flag. It supports no content alignment, and its SaveCore and LoadCore add its two values after
 * the base element's data.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// Holds screen items on a screen, with individual screen revealed by clicking its corresponding headbar.
    /// </summary>
    public sealed class DiagramAccordion : DiagramTabbedParent, ISecondaryColorItem, IListItem
    {
        #region Fields

        /// <summary>
        /// Set to the default secondary color only by the diagramInfo constructor; the
        /// parameterless constructor leaves default(Color).
        /// </summary>
        private System.Windows.Media.Color mSecondaryColor;
        /// <summary>
        /// Starts false in every constructor, since none of them sets it.
        /// </summary>
        private bool mShowScrollBar;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramAccordion"/> class.
        /// </summary>
        internal DiagramAccordion()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramAccordion"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        internal DiagramAccordion(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
            mSecondaryColor = DiagramUIElement.DefaultSecondaryColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramAccordion"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        public DiagramAccordion(DiagramInfo diagramInfo)
            : this(diagramInfo, true)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the secondary color of the item.
        /// </summary>
        /// <value>The secondary color of the item.</value>
        [Styling(StylingTypes.All)]
        public System.Windows.Media.Color SecondaryColor
        {
            get
            {
                return mSecondaryColor;
            }
            set
            {
                this.ChangeProperty("SecondaryColor", ref mSecondaryColor, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected item index.
        /// </summary>
        /// <value>The selected item index.</value>
        int IListItem.SelectedItemIndex
        {
            get
            {
                // The IListItem view of the selection reads and writes the same field as
                // SelectedTabIndex, so values set through the interface are clamped by the same
                // text-based range.
                return base.SelectedTabIndex;
            }

            set
            {
                base.SelectedTabIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets a bool indicated whether to show the scrollbar on the accordion or not.
        /// </summary>
        /// <value><see langword="true"/> if the accordion should scroll.</value>
        [Styling(StylingTypes.All)]
        public bool ShowScrollBar
        {
            get
            {
                return mShowScrollBar;
            }
            set
            {
                this.ChangeProperty<bool>("ShowScrollBar", ref mShowScrollBar, value);
            }
        }

        /// <summary>
        /// Gets the content alignments which this element supports.
        /// </summary>
        /// <value></value>
        public override ContentAlignment SupportedContentAlignments
        {
            get
            {
                // No content alignments are supported
                return 0;
            }
        }

        #endregion

        #region Methods

        internal override void SaveCore(IDnaSerializationContext context)
        {
            // Base data, including the tab index and both base colors, is written first, then the
            // secondary color and the scroll-bar flag under their own names.
            base.SaveCore(context);
            context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
            context.WriteData("ShowScrollBar", mShowScrollBar);
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);
            // Loaded through the property setters, so each change goes through ChangeProperty just
            // as an edit would.
            this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
            this.ShowScrollBar = context.ReadBoolean("ShowScrollBar");
        }

        #endregion
    }
}
