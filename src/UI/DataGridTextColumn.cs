/*
 * Describes a grid cell whose text, image and dropdown-arrow flag are fixed when it is constructed
 * and never change after that. DataGridInfo.Init also uses this class to fill short rows with
 * blank cells that have empty text, no image and no arrow. The row and column index are passed to
 * the DataGridColumnInfo base.
 */
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.Properties;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class DataGridTextColumn : DataGridColumnInfo
    {
        public DataGridTextColumn(DataGridItemInfo row, int index, string text, ImageSource image, bool showDropDownArrow)
            : base(row, index)
        {
            mText = text;
            mImage = image;
            mShowDropDownArrow = showDropDownArrow;
        }

        public override string Text
        {
            get { return mText; }
        }
        
        public override ImageSource Image
        {
            get { return mImage; }
        }

        public override bool ShowDropdownArrow
        {
            get { return mShowDropDownArrow; }
        }

        private string mText;
        private ImageSource mImage;
        private bool mShowDropDownArrow;
    }
}
