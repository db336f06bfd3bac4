/*
 * Keeps a GoXam link layer's drawing order in step with the order of the document's Lines by
 * remapping the index WPF asks for in GetVisualChild. The map from
 * OrderedLayerHelper.BuildIndexMap is rebuilt lazily when flagged invalid, when the child count
 * changes, or when a mapped link's data no longer matches the model. Without a document the
 * layer's own order is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Northwoods.GoXam;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class OrderedLinkLayer : LinkLayer
    {
        private int[] mIndexMap;
        private bool mIndexMapInvalid = true;

        internal void InvalidateOrder()
        {
            mIndexMapInvalid = true;

            // regenerate visuals for all links in this layer
            List<Link> _links = new List<Link>(this.Links);
            // The links are copied into a list first, so removing and re-adding them does not
            // change the sequence being walked.
            foreach (Link _link in _links)
            {
                this.Remove(_link);
                this.Add(_link);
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

                Link _linkVisual = base.GetVisualChild(_indexInVisualTree) as Link;

                DiagramInfo _doc = (this.Diagram as DiagramControl).DiagramInfo;
                // Spot check: if the mapped visual's data differs from the model line at the same
                // position, the map is stale and is rebuilt; if that yields no map, the requested
                // index is used unchanged.
                if (_doc != null && index >= 0 && index < _doc.Lines.Count)
                {
                    if (_linkVisual.Data != _doc.Lines[index])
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
                // base.GetVisualChild is passed instead of the override, so building the map reads
                // the layer's raw order rather than recursing into the remapping.
                mIndexMap = OrderedLayerHelper.BuildIndexMap<DiagramLine>(_doc.Lines, VisualChildrenCount, new Func<int, Visual>(base.GetVisualChild), new Func<object, DiagramLine>(getDataFromVisual));
            }
        }

        private DiagramLine getDataFromVisual(object visual)
        {
            Link _link = visual as Link;
            if (_link != null)
            {
                return _link.Data as DiagramLine;
            }
            else
            {
                return null;
            }
        }
    }
}
