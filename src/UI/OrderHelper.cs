/*
 * Reorders shapes and connecting lines in a diagram's drawing order, where a higher index in the
 * Items or Lines list draws further in front. The single-element overloads look up the GoXam Node
 * or Link for the data object and forward to the collection overloads. The collection overloads
 * pass the selection, one index-finding function and an undo name to moveNodes or moveLinks. Those
 * compute a destination only for the leading element, shift every selected element by the same
 * delta, and add each shift to the model's current compound undo edit. Items move only among
 * peers: top-level items, or the subitems of the nearest non-group ancestor, with groups passed
 * through so their members move as one block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Northwoods.GoXam;
using Northwoods.GoXam.Model;

using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.UI
{
  internal static class OrderHelper
  {
    #region Line ordering: SendToBack, SendBackward, BringForward, BringToFront

    /// <summary>
    /// Both arguments are checked even though the result never depends on them, so the signature
    /// matches the Func&lt;DiagramInfo, DiagramLine, int&gt; that moveLinks takes as its callback.
    /// </summary>
    public static int GetBackLineIndex(DiagramInfo diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (line == null) throw new ArgumentNullException("line");

      // back is always index 0
      return 0;
    }

    /// <summary>
    /// The result is the last position of Lines whatever the line's current index: with 5 lines it
    /// is always 4.
    /// </summary>
    public static int GetFrontLineIndex(DiagramInfo diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (line == null) throw new ArgumentNullException("line");

      // front is always end of list
      return diagram.Lines.Count - 1;
    }

    /// <summary>
    /// Steps one position back, so a line at 3 gives 2; a line already first stays at 0, and a line
    /// that IndexOf does not find gives -1.
    /// </summary>
    public static int GetPreviousLineIndex(DiagramInfo diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (line == null) throw new ArgumentNullException("line");

      var index = diagram.Lines.IndexOf(line);
      if (index > 0)
      {
        return index - 1;
      }
      if (index == 0)
      {
        return 0;
      }

      return -1; // error
    }

    /// <summary>
    /// Steps one position forward; a line already last keeps its own index, so with 5 lines a line
    /// at 4 gives 4, the delta in moveLinks is 0 and no edit is recorded.
    /// </summary>
    public static int GetNextLineIndex(DiagramInfo diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (line == null) throw new ArgumentNullException("line");

      var index = diagram.Lines.IndexOf(line);
      if (index < diagram.Lines.Count - 1)
      {
        return index + 1;
      }
      if (index == diagram.Lines.Count - 1)
      {
        return index;
      }

      return -1; // error
    }

    #endregion Line ordering

    #region Item ordering: SendToBack, SendBackward, BringForward, BringToFront

    /// <summary>
    /// Gets the back-most index that the item is allowed to reside at.
    /// </summary>
    /// <param name="diagram">The diagram that is to be examined.</param>
    /// <param name="item">The item to obtain an index for.</param>
    /// <returns>The backest-most index that the item can reside at, otherwise -1 on a failure.</returns>
    public static int GetBackItemIndex(DiagramInfo diagram, DiagramItem item)
    {
      // getParentedItem first pairs the item with its nearest non-group ancestor, and that
      // ancestor decides whether the top-level items or the ancestor's subitems are the peers that
      // the private method searches.
      return getBackItemIndex(diagram, getParentedItem(diagram, item));
    }

    /// <summary>
    /// Gets the front-most index that the item is allowed to reside at.
    /// </summary>
    /// <param name="diagram">The diagram that is to be examined.</param>
    /// <param name="item">The item to obtain an index for.</param>
    /// <returns>The frontest-most index that the item can reside at, otherwise -1 on a failure.</returns>
    public static int GetFrontItemIndex(DiagramInfo diagram, DiagramItem item)
    {
      return getFrontItemIndex(diagram, getParentedItem(diagram, item));
    }

    /// <summary>
    /// Gets the previous index at which an item is able to reside.
    /// </summary>
    /// <param name="diagram">The diagram that is to be examined.</param>
    /// <param name="item">The item to obtain an index for.</param>
    /// <returns>The closest previous valid index for the item, otherwise -1 on a failure.</returns>
    public static int GetPreviousItemIndex(DiagramInfo diagram, DiagramItem item)
    {
      return getPreviousItemIndex(diagram, getParentedItem(diagram, item));
    }

    /// <summary>
    /// Gets the next index that an item is able to reside at.
    /// </summary>
    /// <param name="diagram">The diagram that is to be examined.</param>
    /// <param name="item">The item to obtain an index for.</param>
    /// <returns>The closest next valid index for the item, otherwise -1 on a failure.</returns>
    public static int GetNextItemIndex(DiagramInfo diagram, DiagramItem item)
    {
      return getNextItemIndex(diagram, getParentedItem(diagram, item));
    }

    /// <summary>
    /// A top-level item can go to 0. An item inside a container can go no further back than
    /// parentIndex + 1, just in front of the container, so a container at 6 gives 7. The result is
    /// -1 when the container ID no longer resolves.
    /// </summary>
    private static int getBackItemIndex(DiagramInfo diagram, ParentedItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      // ArgumentException rather than ArgumentNullException, because the parameter is a struct and
      // only its Item field can be null.
      if (item.Item == null) throw new ArgumentException("item");

      if (item.ParentId == 0)
      {
        return 0;
      }

      var parent = getItem(diagram, item.ParentId);
      if (parent != null)
      {
        int parentIndex = diagram.Items.IndexOf(parent);
        return parentIndex + 1;
      }

      return -1; // error
    }

    private static int getFrontItemIndex(DiagramInfo diagram, ParentedItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (item.Item == null) throw new ArgumentException("item");

      if (item.ParentId == 0)
      {
        // For a top-level item, the other items with ParentGroupId 0 are scanned for the one
        // furthest in front. If no such block lies ahead of the item, including when there is no
        // other top-level item, the item's own index is returned.
        DiagramItem frontItem = null;
        int frontIndex = -1;

        foreach (var childItem in diagram.Items)
        {
          if (childItem.ParentGroupId == 0 && childItem != item.Item)
          {
            int childIndex = diagram.Items.IndexOf(childItem);
            if (childIndex > frontIndex)
            {
              // getFinalDescendant carries the target past the whole block of a group peer: a
              // group at 5 whose members reach index 9 gives 9, not 5.
              frontItem = getFinalDescendant(diagram, childItem);
              frontIndex = diagram.Items.IndexOf(frontItem);
            }
          }
        }

        if (frontIndex < diagram.Items.IndexOf(item.Item))
        {
          return diagram.Items.IndexOf(item.Item);
        }

        return frontIndex;
      }
      else
      {
        var parent = getItem(diagram, item.ParentId);
        if (parent != null)
        {
          // The scan starts from the container's own index, so an item with no other siblings
          // lands just in front of its container.
          var frontItem = parent;
          int frontIndex = diagram.Items.IndexOf(parent);

          foreach (var childId in parent.SubitemIds)
          {
            var childItem = getItem(diagram, childId);
            if (childItem != null && childItem != item.Item)
            {
              int childIndex = diagram.Items.IndexOf(childItem);
              if (childIndex > frontIndex)
              {
                frontItem = getFinalDescendant(diagram, childItem);
                frontIndex = diagram.Items.IndexOf(frontItem);
              }
            }
          }

          // If the front-most sibling block lies ahead of the item, the item takes that block's
          // last index and the siblings in between shift back by one. Otherwise the item already
          // sits after them, and frontIndex + 1 is its own slot. Example: container 2, item 3,
          // sibling 4 gives 4; container 2, siblings 3 and 4, item 5 gives 5, so there is no move.
          if (frontIndex > diagram.Items.IndexOf(item.Item))
          {
            return frontIndex;
          }

          return frontIndex + 1;
        }
      }

      return -1; // error
    }

    /// <summary>
    /// Looks for the nearest peer behind the item, meaning the largest index still below the
    /// item's, and returns that peer's own index with no descendant lookup. Example: peers at 1 and
    /// 4 with the item at 6 give 4.
    /// </summary>
    private static int getPreviousItemIndex(DiagramInfo diagram, ParentedItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (item.Item == null) throw new ArgumentException("item");

      var currentIndex = diagram.Items.IndexOf(item.Item);

      if (item.ParentId == 0)
      {
        DiagramItem nextItem = null;
        // int.MinValue as the start lets any lower index win the first comparison.
        var previousIndex = int.MinValue;

        foreach (var child in diagram.Items)
        {
          if (child.ParentGroupId == 0 && child != item.Item)
          {
            var childIndex = diagram.Items.IndexOf(child);
            if (childIndex > previousIndex && childIndex < currentIndex)
            {
              nextItem = child;
              previousIndex = childIndex;
            }
          }
        }

        // if no item found, use current
        if (nextItem == null)
        {
          // Returning the item's own index makes the delta in moveNodes 0, so nothing in the
          // selection moves.
          return currentIndex;
        }

        return previousIndex;
      }
      else
      {
        var parent = getItem(diagram, item.ParentId);
        if (parent != null)
        {
          DiagramItem nextItem = null;
          var previousIndex = int.MinValue;

          foreach (var childId in parent.SubitemIds)
          {
            var child = getItem(diagram, childId);
            if (child != null && child != item.Item)
            {
              var childIndex = diagram.Items.IndexOf(child);
              if (childIndex > previousIndex && childIndex < currentIndex)
              {
                nextItem = child;
                previousIndex = childIndex;
              }
            }
          }

          // if no item found, use current
          if (nextItem == null)
          {
            return currentIndex;
          }

          return previousIndex;
        }
      }

      return -1; // error
    }

    /// <summary>
    /// Looks for the nearest peer in front, meaning the smallest index above the item's, and
    /// returns the index of that peer's final descendant so one step forward clears a whole group
    /// block. Example: item at 2 and a peer group at 3 whose members reach 6 give 6.
    /// </summary>
    private static int getNextItemIndex(DiagramInfo diagram, ParentedItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (item.Item == null) throw new ArgumentException("item");

      var currentIndex = diagram.Items.IndexOf(item.Item);

      if (item.ParentId == 0)
      {
        DiagramItem nextItem = null;
        // Int32.MaxValue as the start lets any higher index win the first comparison.
        var nextIndex = Int32.MaxValue;

        foreach (var child in diagram.Items)
        {
          if (child.ParentGroupId == 0 && child != item.Item)
          {
            var childIndex = diagram.Items.IndexOf(child);
            if (childIndex < nextIndex && childIndex > currentIndex)
            {
              nextItem = child;
              nextIndex = childIndex;
            }
          }
        }

        // if no item found, use current
        if (nextItem == null)
        {
          return currentIndex;
        }

        var result = getFinalDescendant(diagram, nextItem);
        var final = diagram.Items.IndexOf(result);
        return final;
      }
      else
      {
        var parent = getItem(diagram, item.ParentId);
        if (parent != null)
        {
          DiagramItem nextItem = null;
          var nextIndex = Int32.MaxValue;

          foreach (var childId in parent.SubitemIds)
          {
            var child = getItem(diagram, childId);
            if (child != null && child != item.Item)
            {
              var childIndex = diagram.Items.IndexOf(child);
              if (childIndex < nextIndex && childIndex > currentIndex)
              {
                nextItem = child;
                nextIndex = childIndex;
              }
            }
          }

          // if no item found, use current
          if (nextItem == null)
          {
            return currentIndex;
          }

          var result = getFinalDescendant(diagram, nextItem);
          var final = diagram.Items.IndexOf(result);
          return final;
        }
      }

      return -1; // error
    }

    #endregion Item ordering

    #region Moving Nodes and Links

    public static bool BringToFront(DiagramControl diagram, DiagramItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      // Wraps the single node in a one-element array, so one item takes the same path and undo
      // handling as a multi-selection.
      return BringToFront(diagram, new[] { diagram.PartManager.FindNodeForData(item, diagram.Model) });
    }

    public static bool BringForward(DiagramControl diagram, DiagramItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      return BringForward(diagram, new[] { diagram.PartManager.FindNodeForData(item, diagram.Model) });
    }

    public static bool SendToBack(DiagramControl diagram, DiagramItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      return SendToBack(diagram, new[] { diagram.PartManager.FindNodeForData(item, diagram.Model) });
    }

    public static bool SendBackward(DiagramControl diagram, DiagramItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      return SendBackward(diagram, new[] { diagram.PartManager.FindNodeForData(item, diagram.Model) });
    }

    public static bool BringForward(DiagramControl diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      // Lines follow the same pattern, using FindLinkForData to reach the GoXam Link.
      return BringForward(diagram, new[] { diagram.PartManager.FindLinkForData(line, diagram.Model) });
    }

    public static bool BringToFront(DiagramControl diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      return BringToFront(diagram, new[] { diagram.PartManager.FindLinkForData(line, diagram.Model) });
    }

    public static bool SendBackward(DiagramControl diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      return SendBackward(diagram, new[] { diagram.PartManager.FindLinkForData(line, diagram.Model) });
    }

    public static bool SendToBack(DiagramControl diagram, DiagramLine line)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      return SendToBack(diagram, new[] { diagram.PartManager.FindLinkForData(line, diagram.Model) });
    }

    public static bool BringToFront(DiagramControl diagram, IEnumerable<Node> nodes)
    {
      // true makes moveNodes process the front-most element first; the index function decides the
      // destination.
      return moveNodes(diagram, nodes, getFrontItemIndex, Resources.DiagramCommands_BringToFront_Name, true);
    }

    public static bool BringForward(DiagramControl diagram, IEnumerable<Node> nodes)
    {
      return moveNodes(diagram, nodes, getNextItemIndex, Resources.DiagramCommands_BringForward_Name, true);
    }

    public static bool SendToBack(DiagramControl diagram, IEnumerable<Node> nodes)
    {
      // false makes moveNodes process the back-most element first.
      return moveNodes(diagram, nodes, getBackItemIndex, Resources.DiagramCommands_SendToBack_Name, false);
    }

    public static bool SendBackward(DiagramControl diagram, IEnumerable<Node> nodes)
    {
      return moveNodes(diagram, nodes, getPreviousItemIndex, Resources.DiagramCommands_SendBackward_Name, false);
    }

    public static bool BringToFront(DiagramControl diagram, IEnumerable<Link> links)
    {
      // The public line-index methods already match the callback signature, so they are passed
      // directly without a ParentedItem wrapper.
      return moveLinks(diagram, links, GetFrontLineIndex, Resources.DiagramCommands_BringToFront_Name, true);
    }

    public static bool BringForward(DiagramControl diagram, IEnumerable<Link> links)
    {
      return moveLinks(diagram, links, GetNextLineIndex, Resources.DiagramCommands_BringForward_Name, true);
    }

    public static bool SendToBack(DiagramControl diagram, IEnumerable<Link> links)
    {
      return moveLinks(diagram, links, GetBackLineIndex, Resources.DiagramCommands_SendToBack_Name, false);
    }

    public static bool SendBackward(DiagramControl diagram, IEnumerable<Link> links)
    {
      return moveLinks(diagram, links, GetPreviousLineIndex, Resources.DiagramCommands_SendBackward_Name, false);
    }

    /// <summary>
    /// Structure for pairing an item with its parent's ID.
    /// </summary>
    private struct ParentedItem
    {
      public DiagramItem Item;
      /// <summary>
      /// ID of the nearest ancestor that is not a DiagramGroup, or 0 when the item is top-level or
      /// only groups lie above it. This value, not ParentGroupId, decides which peers the item is
      /// ordered among.
      /// </summary>
      public long ParentId;

      public ParentedItem(DiagramItem item, long parentId)
      {
        this.Item = item;
        this.ParentId = parentId;
      }
    }

    private static ParentedItem getParentedItem(DiagramInfo diagram, DiagramItem item)
    {
      return new ParentedItem(item, getParentId(diagram, item));
    }

    /// <summary>
    /// Climbs the ParentGroupId links through DiagramGroup ancestors and returns the first ancestor
    /// ID that is not a group. Reaching 0, or an ID that no longer resolves, gives 0. Example: an
    /// item in group 12, which sits inside container 7, gives 7.
    /// </summary>
    private static long getParentId(DiagramInfo diagram, DiagramItem item)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (item == null) throw new ArgumentNullException("item");

      long result;
      while ((result = item.ParentGroupId) != 0)
      {
        DiagramItem parent = getItem(diagram, result);
        if (parent != null)
        {
          if (parent is DiagramGroup)
          {
            item = parent;
          }
          else
          {
            return result;
          }
        }
        else
        {
          break;
        }
      }

      return 0;
    }

    private static bool moveNodes(DiagramControl diagram, IEnumerable<Node> nodes, Func<DiagramInfo, ParentedItem, int> callback, string transactionName, bool forward)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (nodes == null) throw new ArgumentNullException("nodes");

      bool result = false;

      // examine the list of nodes
      List<DiagramItem> itemsToMove = new List<DiagramItem>();
      // A selected group is replaced by its direct children, because groups themselves never move;
      // gatherItems then recurses into nested groups.
      foreach (Node node in nodes)
      {
        DiagramItem item = (DiagramItem)node.Data;
        DiagramGroup group = (item as DiagramGroup);
        if (group != null)
        {
          // if a group is found, item to move is its children
          foreach (long childId in group.SubitemIds)
          {
            var child = getItem(diagram.DiagramInfo, childId);
            if (child != null)
            {
              itemsToMove.Add(child);
            }
          }
        }
        else
        {
          itemsToMove.Add(item);
        }
      }

      // create a collection of the items to move
      List<KeyValuePair<int, ParentedItem>> parentedItemsToMove = new List<KeyValuePair<int, ParentedItem>>();
      foreach (var item in itemsToMove)
      {
        // Each key is the element's index captured before any move happens, and the loop below
        // relies on these captured values.
        gatherItems(diagram.DiagramInfo, parentedItemsToMove, new ParentedItem(item, getParentId(diagram.DiagramInfo, item)));
      }

      // order the parented items by their indices, in the correct way
      parentedItemsToMove.Sort((x, y) =>
      {
        return ((forward) ? -1 : 1) * x.Key.CompareTo(y.Key);
      });

      // no items to move
      if (parentedItemsToMove.Count == 0)
      {
        return false;
      }

      // get the index of the front most item
      int frontIndex = diagram.DiagramInfo.Items.IndexOf(parentedItemsToMove[0].Value.Item);

      // get the index of the DESTINATION index of the front most item
      int destIndex = callback(diagram.DiagramInfo, parentedItemsToMove[0].Value);

      // get the difference between these indices
      int indexDelta = destIndex - frontIndex;

      // loop
      for (int i = 0; i < parentedItemsToMove.Count; i++)
      {
        // get the old and new indices
        int oldIndex = parentedItemsToMove[i].Key;
        int newIndex = oldIndex + indexDelta;

        // sanity check those indices
        if (newIndex != oldIndex && oldIndex >= 0 && newIndex >= 0 && oldIndex < diagram.DiagramInfo.Items.Count && newIndex < diagram.DiagramInfo.Items.Count)
        {
          // perform the swap
          SetPartOrderEdit edit = new SetPartOrderEdit(diagram, oldIndex, newIndex, false);
          // Redo is called here to apply the reorder at once; the same edit object is then stored
          // so the undo manager can reverse it.
          edit.Redo();

          // add to the UndoManager
          if (diagram.Model.UndoManager.CurrentEdit == null)
          {
            diagram.Model.UndoManager.CurrentEdit = new Northwoods.GoXam.Model.UndoManager.CompoundEdit() { Name = transactionName };
          }

          // and record the operation
          diagram.Model.UndoManager.CurrentEdit.Edits.Add(edit);
          result = true;
        }
      }

      // true only if at least one element was actually reordered.
      return result;
    }

    /// <summary>
    /// Uses the same shift-by-delta scheme as moveNodes, but over the flat Lines list with no group
    /// expansion or peer scope. Example: bringing lines at 1 and 2 of 5 to the front handles 2
    /// first, with destination 4 and delta 2, so 2 goes to 4 and 1 goes to 3.
    /// </summary>
    private static bool moveLinks(DiagramControl diagram, IEnumerable<Link> links, Func<DiagramInfo, DiagramLine, int> callback, string transactionName, bool forward)
    {
      if (diagram == null) throw new ArgumentNullException("diagram");
      if (links == null) throw new ArgumentNullException("links");

      bool result = false;

      // examine the list of links
      List<DiagramLine> itemsToMove = new List<DiagramLine>();
      foreach (Link link in links)
      {
        DiagramLine line = (DiagramLine)link.Data;
        itemsToMove.Add(line);
      }

      // build a collection of the items to move parented with indices for ordering it
      List<KeyValuePair<int, DiagramLine>> parentedItemsToMove = new List<KeyValuePair<int,DiagramLine>>();
      foreach (var item in itemsToMove)
      {
        parentedItemsToMove.Add(new KeyValuePair<int, DiagramLine>(diagram.DiagramInfo.Lines.IndexOf(item), item));
      }

      // order the parented items by their indices, in the correct way
      parentedItemsToMove.Sort((x, y) =>
      {
        return ((forward) ? -1 : 1) * x.Key.CompareTo(y.Key);
      });

      // no items to move
      if (parentedItemsToMove.Count == 0)
      {
        return false;
      }

      // get the index of the front most item
      int frontIndex = diagram.DiagramInfo.Lines.IndexOf(parentedItemsToMove[0].Value);

      // get the index of the DESTINATION index of the front most item
      int destIndex = callback(diagram.DiagramInfo, parentedItemsToMove[0].Value);

      // get the difference between these indices
      int indexDelta = destIndex - frontIndex;

      // loop
      for (int i = 0; i < parentedItemsToMove.Count; i++)
      {
        // get the old and new indices
        int oldIndex = parentedItemsToMove[i].Key;
        int newIndex = oldIndex + indexDelta;

        // sanity check those indices
        if (newIndex != oldIndex && oldIndex >= 0 && newIndex >= 0 && oldIndex < diagram.DiagramInfo.Lines.Count && newIndex < diagram.DiagramInfo.Lines.Count)
        {
          // perform the swap
          SetPartOrderEdit edit = new SetPartOrderEdit(diagram, oldIndex, newIndex, true);
          edit.Redo();

          // add to the UndoManager
          if (diagram.Model.UndoManager.CurrentEdit == null)
          {
            diagram.Model.UndoManager.CurrentEdit = new Northwoods.GoXam.Model.UndoManager.CompoundEdit() { Name = transactionName };
          }

          // and record the operation
          diagram.Model.UndoManager.CurrentEdit.Edits.Add(edit);
          result = true;
        }
      }

      return result;
    }

    #endregion Moving

    // puts the item into the list, then recursively does the same for its subitems if it is a group
    private static void gatherItems(DiagramInfo diagram, List<KeyValuePair<int, ParentedItem>> itemsToMove, ParentedItem item)
    {
      // groups themselves are not added
      if (!(item.Item is DiagramGroup))
      {
        itemsToMove.Add(new KeyValuePair<int,ParentedItem>(diagram.Items.IndexOf(item.Item), item));
      }

      // The recursion tests IsGroup rather than the DiagramGroup type, and each subitem is given
      // the caller's ParentId instead of a recomputed one.
      if (item.Item.IsGroup)
      {
        foreach (long subitemId in item.Item.SubitemIds)
        {
          DiagramItem subitem = getItem(diagram, subitemId);
          if (subitem != null)
          {
            gatherItems(diagram, itemsToMove, new ParentedItem(subitem, item.ParentId));
          }
        }
      }
    }

    /// <summary>
    /// Returns null instead of throwing when the ID is not in Items, which lets callers skip
    /// subitem IDs that no longer resolve.
    /// </summary>
    private static DiagramItem getItem(DiagramInfo diagram, long id)
    {
      DiagramItem result;
      if (diagram.Items.TryGetById(id, out result))
      {
        return result;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Returns whichever of the group and its descendants, searched recursively, has the highest
    /// index in Items; a non-group or null comes back unchanged. Example: a group at 4 with members
    /// at 5 and 8, where 8 is a group holding an item at 9, gives the item at 9.
    /// </summary>
    private static DiagramItem getFinalDescendant(DiagramInfo diagram, DiagramItem parent)
    {
      if (parent != null && parent.IsGroup)
      {
        var result = parent;
        int resultIndex = diagram.Items.IndexOf(parent);
        foreach (var childId in parent.SubitemIds)
        {
          var child = getFinalDescendant(diagram, getItem(diagram, childId));
          if (child != null)
          {
            int childIndex = diagram.Items.IndexOf(child);
            if (childIndex > resultIndex)
            {
              result = child;
              resultIndex = childIndex;
            }
          }
        }

        return result;
      }

      return parent;
    }
  }
}
