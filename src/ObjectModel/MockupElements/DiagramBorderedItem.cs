/*
 * Base for diagram items drawn with a border, holding the border's color, thickness and line style
 * plus a desaturation flag. Each property is set through ChangeProperty and carries the Styling
 * attribute. SaveCore and LoadCore store the four values by name after the base item's data, with
 * the line style kept as its enum name.
 */
using System;
using System.Linq;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// A base for types which have border rendered as part of their UI.
    /// </summary>
    public class DiagramBorderedItem : DiagramItem,
        IBorderColorItem,
        IDesaturatedItem
    {
        #region Fields

        /// <summary>
        /// Black, applied as the starting border color by the diagramInfo constructor.
        /// </summary>
        public static readonly Color DefaultBorderColor = System.Windows.Media.Colors.Black;

        private Color mBorderColor;
        private double mBorderThickness;
        /// <summary>
        /// No constructor sets this, so new items begin with default(LineStyle) unless a subclass
        /// changes it, as DiagramShape does.
        /// </summary>
        private LineStyle mBorderStyle;
        private bool mIsDesaturated;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBorderedItem"/> class.
        /// </summary>
        internal DiagramBorderedItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramBorderedItem"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        internal DiagramBorderedItem(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
            this.mBorderColor = DiagramBorderedItem.DefaultBorderColor;
            // New items get a 1.0 border; the parameterless constructor leaves the thickness at 0.
            this.mBorderThickness = 1.0;
        }

        #endregion

        #region Properties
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
        /// Gets or sets the thickness of the item's border.
        /// </summary>
        /// <value>The thickness of the item's border.</value>
        [Styling(StylingTypes.All)]
        public double BorderThickness
        {
            get
            {
                return mBorderThickness;
            }
            set
            {
                this.ChangeProperty("BorderThickness", ref mBorderThickness, value);
            }
        }

        /// <summary>
        /// Gets or sets the style used to render the item's border.
        /// </summary>
        /// <value>The style to render the item's border.</value>
        [Styling(StylingTypes.All)]
        public LineStyle BorderStyle
        {
            get
            {
                return mBorderStyle;
            }
            set
            {
                this.ChangeProperty("BorderStyle", ref mBorderStyle, value);
            }
        }

        /// <summary>
        /// Gets or sets whether to desaturare the item.
        /// </summary>
        /// <value><see langword="true"/> if the item should be desaturated.</value>
        [Styling(StylingTypes.All)]
        public bool IsDesaturated
        {
            get
            {
                return mIsDesaturated;
            }
            set
            {
                this.ChangeProperty("IsDesaturated", ref mIsDesaturated, value);
            }
        }

        #endregion

        #region Methods

        internal override void SaveCore(IDnaSerializationContext context)
        {
            base.SaveCore(context);
            context.WriteData("BorderColor", ColorHelper.ToXmlString(this.mBorderColor));
            context.WriteData("BorderThickness", this.mBorderThickness);
            // The style is saved as its enum name, so renaming a LineStyle member makes earlier
            // saved data unreadable by LoadCore.
            context.WriteData("BorderStyle", this.mBorderStyle.ToString());
            context.WriteData("IsDesaturated", this.mIsDesaturated);
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);
            this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
            this.BorderThickness = context.ReadDouble("BorderThickness");
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
            // LineStyle does not define.
            this.BorderStyle = (LineStyle)Enum.Parse(typeof(LineStyle), context.ReadString("BorderStyle"));
            this.IsDesaturated = context.ReadBoolean("IsDesaturated");
        }

        #endregion
    }
}
