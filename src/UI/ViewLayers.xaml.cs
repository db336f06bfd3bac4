/*
 * Button handlers for the layers panel. Each one reads the MainDocument from DataContext and its
 * current View, then renames, duplicates, adds, deletes or merges layers through them, keeping
 * ctlLayers' selection in step after a merge.
 */
using System;
using System.Windows;
using Ralbevio.LannoRex.Sketch;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Interaction logic for ViewLayers.xaml
    /// </summary>
    public partial class ViewLayers
    {
        /// <summary>
        /// Starts in-place editing of the selected row; committing the new name is handled by the
        /// list control.
        /// </summary>
        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            ctlLayers.BeginItemEdit(ctlLayers.SelectedIndex);
        }

        private void btnDup_Click(object sender, RoutedEventArgs e)
        {
            var view = (DataContext as MainDocument).View;
            if (view == null)
                return;

            view.DuplicateLayer();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var view = (DataContext as MainDocument).View;
            if (view == null)
                return;
            var doc = view.Document;

            int index;
            // Numbering starts from the current layer's position, or after the last layer when no
            // layer is current.
            if (view.Layer == null)
                index = view.Layers.Count;
            else
                index = view.Layers.IndexOf(view.Layer);

            string str;

            // Raises the number until no layer has that name. For example, index 1 first tries the
            // name ending in 2, and if that name exists, tries 3.
            do
            {
                str = Ralbevio.LannoRex.Sketch.Properties.Resources.LayerName + " " + (index + 1);

                if (doc.FindLayer(str) == null)
                    break;

                ++index;
            }
            while (true);

            view.AddNewLayerTrans(str);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            var view = (DataContext as MainDocument).View;
            if (view == null)
                return;

            if (view.AllowDeletingLayer)
            {
                view.RemoveLayer();
            }
        }

        private void btnMerge_Click(object sender, RoutedEventArgs e)
        {
            var doc = (DataContext as MainDocument);
            if (doc == null)
                return;

            // If a layer exists at the next index, MergeDown runs on that index. For the last row,
            // MergeDown runs on the selection itself, and the layer one position up becomes the
            // edited layer. In both cases the list selection follows idx.
            var idx = ctlLayers.SelectedIndex + 1;
            var layer = doc.GetLayer(idx);

            if (layer != null)
                doc.MergeDown(idx);
            else if (ctlLayers.SelectedIndex > 0)
            {
                idx -= 2;

                doc.MergeDown(ctlLayers.SelectedIndex);
                doc.EditedObject.Layer = doc.View.Layers[idx];
            }

            ctlLayers.SelectedIndex = idx;
        }

    }
}
