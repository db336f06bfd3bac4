/*
 * Models a multi-screen container element that shows one tab at a time, holding a background
 * color, a border color and the index of the selected tab. The selected index is kept within a
 * range set by how many multi-text parts the element's Text has. Changing Text re-applies that
 * range to the current index. SaveCore and LoadCore extend the base element's persistence with the
 * three values, written and read by name.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// A container type which holds child items of multiple screens and allows the user to switch between them.
    /// </summary>
    public class DiagramTabbedParent : DiagramGroupingElement,
        IBackgroundColorItem,
        IBorderColorItem
    {
        #region Fields

        /// <summary>
        /// The default background color of the element.
        /// </summary>
        private System.Windows.Media.Color mBackgroundColor;
        /// <summary>
        /// Kept at 0 or above and no higher than the multi-text part count of Text; the
        /// SelectedTabIndex setter and the Text setter enforce this.
        /// </summary>
        private int mSelectedTabIndex;

        /// <summary>
        /// The backing field for the BorderColor property. This value is the default border color of the element.
        /// </summary>
        private System.Windows.Media.Color mBorderColor;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramTabbedParent"/> class.
        /// </summary>
        internal DiagramTabbedParent()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramTabbedParent"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        internal DiagramTabbedParent(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
            // Colors are given their defaults only through this constructor; the parameterless
            // constructor leaves them at default(Color).
            this.ContentAlignment = ContentAlignment.TopLeft;

            mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;

            mBorderColor = DiagramUIElement.DefaultBorderColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramTabbedParent"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        public DiagramTabbedParent(DiagramInfo diagramInfo)
            : this(diagramInfo, true)
        {
        }

        #endregion

        #region Properties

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
        /// Gets or sets the selected tab. Each part of multi-text separated by dashes corresponds to a tab index.
        /// </summary>
        /// <value>The index of the selected tab.</value>
        public int SelectedTabIndex
        {
            get
            {
                return mSelectedTabIndex;
            }
            set
            {
                // The value is raised to 0 if negative, then capped at the part count of the
                // current Text. For example, when that count is 3, a value of 7 is stored as 3 and
                // a value of -2 as 0.
                this.ChangeProperty("SelectedTabIndex", ref mSelectedTabIndex, Math.Min(DiagramTextHelper.CountMultitextParts(this.Text), Math.Max(0, value)));
            }
        }

        /// <summary>
        /// Gets or sets the color of the item's border.
        /// </summary>
        /// <value>The color of the item's border.</value>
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
        /// Gets or sets the text displayed on the item.
        /// </summary>
        /// <value>The item's display text.</value>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // The base text is assigned first so that the clamp below counts the parts of the
                // new text.
                base.Text = value;

                // Update the selected tab if necessary (number of tabs may have changed with this new text and selected tab might have been out of bounds).
                this.SelectedTabIndex = Math.Min(DiagramTextHelper.CountMultitextParts(this.Text), Math.Max(0, mSelectedTabIndex));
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
                // Left and right alignments only; centered alignments are not supported
                return ContentAlignment.BottomRight | ContentAlignment.BottomLeft | ContentAlignment.TopLeft | ContentAlignment.TopRight |
                    ContentAlignment.MiddleLeft | ContentAlignment.MiddleRight;
            }
        }

        #endregion

        #region Methods

        internal override void SaveCore(IDnaSerializationContext context)
        {
            base.SaveCore(context);
            // Colors are stored through ColorHelper's string form under fixed names; LoadCore must
            // read the same names back.
            context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
            context.WriteData("SelectedTabIndex", mSelectedTabIndex);
            context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            // SelectedTabIndex is read after base.LoadCore, so its clamp uses whatever Text holds
            // at that point rather than the text that was saved.
            base.LoadCore(context);
            this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
            this.SelectedTabIndex = context.ReadInt32("SelectedTabIndex");
            this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
        }

        #endregion
    }
}
