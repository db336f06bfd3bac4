/*
 * Holds the data for one breadcrumb entry: the breadcrumb element, its display text and its image,
 * all fixed at construction. Only HasArrow can change later; it starts false and changes only
 * through its setter.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class BreadcrumbItemInfo
    {
        private ObjectModel.MockupElements.DiagramBreadcrumb mItem;
        private string mText;
        private ImageSource mImage;
        private bool mHasArrow;
        public BreadcrumbItemInfo(ObjectModel.MockupElements.DiagramBreadcrumb item, string text, ImageSource image)
        {
            this.mItem = item;
            this.mText = text;
            this.mImage = image;
        }
        public ObjectModel.MockupElements.DiagramBreadcrumb Item
        {
            get { return this.mItem; }
        }
        public string Text
        {
            get { return this.mText; }
        }
        public ImageSource Image
        {
            get { return this.mImage; }
        }
        public bool HasArrow
        {
            get { return this.mHasArrow; }
            set { this.mHasArrow = value; }
        }
    }
}
