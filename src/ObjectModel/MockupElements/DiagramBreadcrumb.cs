/*
 * Models a breadcrumb element with a border color and an auto-size flag and no supported content
 * alignment. New breadcrumbs take the shared default border color, while auto-size starts off.
 * Both values go through ChangeProperty and are saved and loaded by name after the base element's
 * data.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// Represents a "breadcrumb" element.
    /// </summary>
    public class DiagramBreadcrumb : DiagramUIElement,
        IBorderColorItem,
        ICanEnableItem,
        IAutoSizeItem
    {
        #region Fields

        /// <summary>
        /// The backing field for the BorderColor property. This value is the default border color of the element.
        /// </summary>
        private System.Windows.Media.Color mBorderColor;
        /// <summary>
        /// Starts false in every constructor, since none of them sets it. Unlike BorderColor, this
        /// property is marked StylingTypes.AutomaticStyling rather than StylingTypes.All.
        /// </summary>
        private bool mAutoSize;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBreadcrumb"/> class.
        /// </summary>
        internal DiagramBreadcrumb()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBreadcrumb"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        internal DiagramBreadcrumb(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
            // Only the diagramInfo constructor assigns the default; the parameterless one leaves
            // default(Color).
            mBorderColor = DiagramUIElement.DefaultBorderColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBreadcrumb"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        public DiagramBreadcrumb(DiagramInfo diagramInfo)
            : this(diagramInfo, true)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the color of the item's border.
        /// </summary>
        /// <value>The border color.</value>
        [Styling(StylingTypes.All)]
        public System.Windows.Media.Color BorderColor
        {
            get
            {
                return mBorderColor;
            }
            set
            {
                this.ChangeProperty("BorderColor", ref mBorderColor, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the size of the item should adjust automatically to contain bound text.
        /// </summary>
        /// <value><see langword="true"/> if an element should resize to display its text.</value>
        [Styling(StylingTypes.AutomaticStyling)]
        public bool AutoSize
        {
            get
            {
                return mAutoSize;
            }
            set
            {
                this.ChangeProperty<bool>("AutoSize", ref mAutoSize, value);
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
            base.SaveCore(context);
            // Written under the same names that LoadCore reads back, so renaming a key on one side
            // alone breaks loading.
            context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
            context.WriteData("AutoSize", mAutoSize);
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);
            // Values are restored through the setters after the base data is loaded.
            this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
            this.AutoSize = context.ReadBoolean("AutoSize");
        }

        #endregion
    }
}
