/*
 * Builds the lookup that ordered layers use to turn a drawing position into a visual-child index.
 * Visuals whose data is not in the model come first, in their existing relative order, followed by
 * the mapped visuals in model order. Because WPF draws children in index order, model items end up
 * on top, stacked in model sequence.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal static class OrderedLayerHelper
    {
        /// <summary>
        /// Example: for model [A, B, C] and visuals [C, X, A, B], X is the only remainder, so the
        /// result is [1, 2, 3, 0], meaning position 0 draws X, then A, B and C.
        /// </summary>
        internal static int[] BuildIndexMap<T>(IList<T> sourceList, int visualChildrenCount, Func<int, Visual> getVisualChild, Func<Object, T> getDataFromVisual)
        {
            int[] _map = new int[sourceList.Count];

            // allocate enough room to hold indexes of visual children that are not in the model,
            // plus room for all items in the collection
            int[] _newMap = new int[visualChildrenCount];
            bool[] _hasMap = new bool[sourceList.Count];
            int _nextRemainderIndex = 0;

            for (int _i = 0; _i < visualChildrenCount; _i++)
            {
                // compare this visuals data to our collection order,
                // if found add to map, else mark visual as remainder
                Visual _child = getVisualChild(_i);
                T _childData = getDataFromVisual(_child);
                int _index = sourceList.IndexOf(_childData);
                if (_index >= 0)
                {
                    _map[_index] = _i;
                    _hasMap[_index] = true;
                }
                else
                {
                    // leave room at the end of the map for all the model items
                    _newMap[_nextRemainderIndex++] = _i;
                }
            }

            // if order items are in Diagram before we add them to the model, we
            // end up with extra entries at the end of the map, pack together 
            // entries that have map, order is preserved at the expense of losing
            // the remainder indexes that do not map to anything in the data model
            int _nextInRange = 0;
            // Compaction drops model items that have no visual: for model [A, B, C] with visuals
            // [C, A], the map [1, unset, 0] packs to [1, 0], and the result is [1, 0].
            for (int _i = 0; _i < _map.Length; _i++)
            {
                if (_hasMap[_i])
                {
                    _map[_nextInRange++] = _map[_i];
                }
            }

            // build our map starting with the remainder at the front, then the
            // part that is in our map

            Array.Copy(_map, 0, _newMap, _nextRemainderIndex, _nextInRange);
            return _newMap;
        }
    }
}
