/*
 * Keeps a GoXam node layer's drawing order matching the document's Items by translating each index
 * WPF requests in GetVisualChild through a map from OrderedLayerHelper.BuildIndexMap. The map is
 * rebuilt on demand after InvalidateOrder, after a change in child count, or when a spot check
 * finds a node whose data differs from the model item at that position. With no document the
 * layer's native order applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Northwoods.GoXam;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class OrderedNodeLayer : NodeLayer
    {
        private int[] mIndexMap;
        private bool mIndexMapInvalid = true;

        internal void InvalidateOrder()
        {
            mIndexMapInvalid = true;

            // regenerate visuals for all nodes in this layer
            List<Node> _nodes = new List<Node>(this.Nodes);
            foreach (Node _node in _nodes)
            {
                this.Remove(_node);
                this.Add(_node);
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (mIndexMapInvalid || (mIndexMap != null && mIndexMap.Length != VisualChildrenCount))
            {
                rebuildIndexMap();
            }

            if (mIndexMap != null)
            {
                int _indexInVisualTree = mIndexMap[index];

                Node _nodeVisual = base.GetVisualChild(_indexInVisualTree) as Node;

                DiagramInfo _doc = (this.Diagram as DiagramControl).DiagramInfo;
                // If the node found through the map does not hold the model item at this position,
                // the order changed without InvalidateOrder, so the map is rebuilt before the
                // lookup is repeated.
                if (_doc != null && index >= 0 && index < _doc.Items.Count)
                {
                    if (_nodeVisual.Data != _doc.Items[index])
                    {
                        // our view is stale, we need to rebuild
                        rebuildIndexMap();
                        if (mIndexMap != null)
                        {
                            _indexInVisualTree = mIndexMap[index];
                        }
                        else
                        {
                            _indexInVisualTree = index;
                        }
                    }
                }

                return base.GetVisualChild(_indexInVisualTree);
            }

            return base.GetVisualChild(index);
        }

        private void rebuildIndexMap()
        {
            mIndexMapInvalid = false;
            mIndexMap = null;

            DiagramInfo _doc = (this.Diagram as DiagramControl).DiagramInfo;
            if (_doc != null)
            {
                // The unmapped base.GetVisualChild is handed over so the helper sees the layer's
                // real child order and does not recurse into this override.
                mIndexMap = OrderedLayerHelper.BuildIndexMap<DiagramItem>(_doc.Items, VisualChildrenCount, new Func<int, Visual>(base.GetVisualChild), new Func<object, DiagramItem>(getDataFromVisual));
            }
        }

        private DiagramItem getDataFromVisual(object visual)
        {
            Node _node = visual as Node;
            if (_node != null)
            {
                return _node.Data as DiagramItem;
            }
            else
            {
                return null;
            }
        }
    }
}
