/*
 * Gives a TextBlock a GridInfo property that owns a DataGridInfo. When the property is replaced or
 * cleared, the old DataGridInfo is disposed, which removes its listeners on the grid control.
 */
using System.Windows;
using System.Windows.Controls;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class DataGridTextBlock : TextBlock
    {
        public DataGridInfo GridInfo
        {
            get { return (DataGridInfo)GetValue(GridInfoProperty); }
            set { SetValue(GridInfoProperty, value); }
        }

        public static DependencyProperty GridInfoProperty
            = DependencyProperty.Register("GridInfo", typeof(DataGridInfo), typeof(DataGridTextBlock),
                                          new FrameworkPropertyMetadata(null, OnGridInfoChanged));
        private static void OnGridInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the old value is disposed; the new one is left as it is.
            DataGridInfo info = e.OldValue as DataGridInfo;
            if (info != null)
                info.Dispose();
        }
    }
}
