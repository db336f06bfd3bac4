/*
 * Models a general shape element, a bordered item that also has a background color and a Shape
 * kind. New shapes start white-filled with a solid border. The shape reports that it supports
 * routing. The background color is virtual so derived elements can override it, and both values
 * are persisted by name after the bordered item's data.
 */
using System;
using System.Linq;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// Represents a shape element.
    /// </summary>
    public class DiagramShape : DiagramBorderedItem,
        IBackgroundColorItem
    {
        #region Fields

        /// <summary>
        /// White, applied as the starting fill by the diagramInfo constructor.
        /// </summary>
        public static readonly Color DefaultBackgroundColor = System.Windows.Media.Colors.White;

        private Color mBackgroundColor;
        private Shape mShape;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramShape"/> class.
        /// </summary>
        internal DiagramShape()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramShape"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        internal DiagramShape(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
            this.mBackgroundColor = DiagramShape.DefaultBackgroundColor;
            // Set through the property rather than the field, so the change is made through
            // ChangeProperty; it replaces the default(LineStyle) left by the base constructor.
            this.BorderStyle = LineStyle.Solid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramShape"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        public DiagramShape(DiagramInfo diagramInfo)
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
        public virtual Color BackgroundColor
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
        /// Gets or sets the type of shape to displays.
        /// </summary>
        /// <value>The type of shape to displays.</value>
        public Shape Shape
        {
            get
            {
                return this.mShape;
            }
            set
            {
                this.ChangeProperty("Shape", ref mShape, value);
            }
        }

        /// <summary>
        /// Gets whether this element supports routing.
        /// </summary>
        /// <value><see langword="true"/> if the element supports routing.</value>
        public override bool SupportsRouting
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Methods

        internal override void SaveCore(IDnaSerializationContext context)
        {
            base.SaveCore(context);
            context.WriteData("BackgroundColor", ColorHelper.ToXmlString(this.mBackgroundColor));
            // Saved as the enum name and parsed back with Enum.Parse, so an unknown or renamed
            // Shape member makes LoadCore throw.
            context.WriteData("Shape", this.mShape.ToString());
        }

        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);
            this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
            // The base load runs first, so the base's border style is restored before the shape
            // kind.
            this.Shape = (Shape)Enum.Parse(typeof(Shape), context.ReadString("Shape"));
        }

        #endregion
    }
}
