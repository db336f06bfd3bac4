/*
 * Models a numbered annotation marker, an ellipse shape with a thick border and a fixed default
 * fill. When the element is assigned to a diagram and has no text yet, it takes the next number
 * after the highest numeric annotation already in that diagram. Routing is switched off, and
 * persistence is inherited unchanged from DiagramShape.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
    /// Defines an ellipse on which a number is automatically displayed.
    /// </summary>
    public sealed class DiagramAutoAnnotation : DiagramShape
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramAutoAnnotation"/> class.
        /// </summary>
        internal DiagramAutoAnnotation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramAutoAnnotation"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        internal DiagramAutoAnnotation(DiagramInfo diagramInfo, bool isNew)
            : base(diagramInfo, isNew)
        {
            // Default annotation background color
            BackgroundColor = Color.FromArgb(0xff, 0xf8, 0xff, 0x3d);

            // 2px border by default
            BorderThickness = 2.0;

            // Start with an empty string and update when diagram is assigned
            Text = String.Empty;

            // Shape is an ellipse
            Shape = Shape.Ellipse;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramAutoAnnotation"/> class.
        /// </summary>
        /// <param name="diagramInfo">The diagram info.</param>
        public DiagramAutoAnnotation(DiagramInfo diagramInfo)
            : this(diagramInfo, true)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether this element supports routing.
        /// </summary>
        /// <value><see langword="true"/> if the element supports routing.</value>
        public override bool SupportsRouting
        {
            get
            {
                // Overrides DiagramShape, which reports true.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the color of the item's background.
        /// </summary>
        /// <value>The color of the item's background.</value>
        [Styling(StylingTypes.All)]
        public override Color BackgroundColor
        {
            get
            {
                // Only forwards to DiagramShape, so storage, change notification and the saved
                // "BackgroundColor" entry all remain the base's.
                return base.BackgroundColor;
            }
            set
            {
                base.BackgroundColor = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the event in which the DiagramInfo object's Assign() method is called
        /// </summary>
        /// <param name="diagram">The diagram.</param>
        protected override void HandleDiagramAssigned(DiagramInfo diagram)
        {
            // A null diagram is rejected before any numbering is done.
            if (diagram == null)
            {
                throw new ArgumentNullException("diagram");
            }

            // Find the highest value of any annotations in the diagram and use that value plus 1.
            double maxAnnotationValue = 0;
            // Only DiagramAutoAnnotation items count. Text that does not parse as a number in the
            // invariant culture, such as empty text or "A", is skipped. NumberStyles.Number
            // accepts group separators, so "1,000" counts as 1000.
            foreach (DiagramItem item in diagram.Items)
            {
                if (item is DiagramAutoAnnotation)
                {
                    DiagramAutoAnnotation annotation = (DiagramAutoAnnotation)item;
                    double annotationValue;
                    if (Double.TryParse(annotation.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out annotationValue))
                    {
                        // The maximum starts at 0, so negative numbers never lower it; with only
                        // "-4" present the next number is still 1.
                        maxAnnotationValue = Math.Max(maxAnnotationValue, annotationValue);
                    }
                }
            }
            // Rounds up after adding 1. For example, texts "1", "3" and "2.5" give a maximum of 3
            // and a next value of 4; a lone "2.5" gives ceiling(3.5) = 4; no numeric annotations
            // give 1.
            int nextValue = (int)Math.Ceiling((maxAnnotationValue + 1));

            // Only an empty text is replaced, so an annotation that already has a number keeps it
            // when assigned again.
            if (String.IsNullOrEmpty(this.Text))
            {
                // If there's no text, assign one.
                this.Text = nextValue.ToString(CultureInfo.InvariantCulture);
            }
        }
        #endregion
    }
}
