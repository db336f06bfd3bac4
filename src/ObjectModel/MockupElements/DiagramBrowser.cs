/*
 * Models a browser-window container with a background color, a border color and a scroll-bar flag,
 * holding child items like other grouping elements. The starting values (shared default colors,
 * scroll bar on) are applied only in the public diagramInfo constructor, after the internal
 * constructor it chains to has run. SaveCore and LoadCore persist the three values by name after
 * the grouping element's data.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// Defines a browser window, which holds items on separate screens.
    /// </summary>
    public class DiagramBrowser : DiagramGroupingElement,
        IBackgroundColorItem,
        IBorderColorItem,
        ICanEnableItem
    {
        #region Fields

        /// <summary>
        /// The backing field for the BackgroundColor property. This value is the default background color of the element.
        /// </summary>
        private System.Windows.Media.Color mBackgroundColor;

        /// <summary>
        /// Backing field for the ShowScrollBar property. This value determines whether the browser should scroll.
        /// </summary>
        private bool mShowScrollBar;

        /// <summary>
        /// The backing field for the BorderColor property. This value is the default border color of the element.
        /// </summary>
        private System.Windows.Media.Color mBorderColor;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBrowser"/> class.
        /// </summary>
        internal DiagramBrowser()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBrowser"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        internal DiagramBrowser(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBrowser"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        public DiagramBrowser(DiagramInfo diagramInfo)
            : this(diagramInfo, true)
        {
            // Runs after the chained constructor, so these defaults apply only when the element is
            // created through this public constructor.
            mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;

            mBorderColor = DiagramUIElement.DefaultBorderColor;

            // The scroll bar is shown by default.
            mShowScrollBar = true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a bool indicating whether to show the scrollbar on the browser or not.
        /// </summary>
        /// <value><see langword="true"/> if the browser should scroll.</value>
        public bool ShowScrollBar
        {
            get
            {
                return mShowScrollBar;
            }
            set
            {
                // Unlike the two color properties, this one has no Styling attribute.
                this.ChangeProperty("ShowScrollBar", ref mShowScrollBar, value);
            }
        }

        /// <summary>
        /// Gets or sets the color of the item's background.
        /// </summary>
        /// <value>The color of the item's background.</value>
        [Styling(StylingTypes.All)]
        public System.Windows.Media.Color BackgroundColor
        {
            get
            {
                return mBackgroundColor;
            }
            set
            {
                this.ChangeProperty("BackgroundColor", ref mBackgroundColor, value);
            }
        }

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

        #endregion

        #region Methods

        internal override void SaveCore(IDnaSerializationContext context)
        {
            base.SaveCore(context);

            // The scroll-bar flag is written first, but each value is stored under its own name,
            // and LoadCore reads them back by those names.
            context.WriteData("ShowScrollBar", mShowScrollBar);
            context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
            context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);

            // Values are restored through the setters after the base data, each going through
            // ChangeProperty.
            this.ShowScrollBar = context.ReadBoolean("ShowScrollBar");
            this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
            this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
        }

        #endregion
    }
}
