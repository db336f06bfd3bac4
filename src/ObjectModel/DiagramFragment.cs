/*
 * Copies a chosen set of shapes and lines out of a diagram into a fragment, turns it into UTF-8
 * XML bytes, and rebuilds such bytes against a target diagram. Adding an item also pulls in its
 * group members recursively, then every line whose two ends are both inside the fragment; both
 * lists keep the diagram's own order. On restore, Load runs with mDiagram set to the target and
 * renames each serialized id through the MappingId event, so one old id always becomes the same
 * new id. mDiagram is cleared afterwards, so AddItem and AddLine throw on restored fragments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Threading;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public class DiagramFragment : IDnaSerializable
	{
		/// <summary>
		/// Holds the source diagram while building and the target diagram only during
		/// CreateFromData, and is null afterwards; null is the read-only marker that AddItem and
		/// AddLine check.
		/// </summary>
		private DiagramInfo mDiagram;
		private HashSet<DiagramItem> mItemSet;
		private HashSet<DiagramLine> mLineSet;
		private List<DiagramItem> mItems;
		private List<DiagramLine> mLines;
		/// <summary>
		/// For each id type, maps each serialized id to the new id issued by the target diagram; it
		/// is recreated on every Load.
		/// </summary>
		private Dictionary<string, Dictionary<long, long>> mMappedIdTables;

		public static DiagramFragment CreateFromData(byte[] data, DiagramInfo target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			using (MemoryStream ms = new MemoryStream(data))
			{
				XmlReaderSettings xrs = new XmlReaderSettings();
				// The outer using owns the stream, so the reader must not close it.
				xrs.CloseInput = false;
				using (XmlReader xr = XmlReader.Create(ms, xrs))
				{
					DnaXmlDeserializer deserializer = new DnaXmlDeserializer(xr);

					if (deserializer.RootItemName != "DiagramFragment")
						throw new ArgumentException("Invalid data.", "data");

					DiagramFragment dw = new DiagramFragment();
					// Load needs the target to resolve items and issue fresh ids; clearing it
					// afterwards makes the fragment read-only.
					dw.mDiagram = target;
					deserializer.ReadItem(dw);
					dw.mDiagram = null;

					return dw;
				}
			}
		}

		private DiagramFragment()
		{
		}

		public DiagramFragment(DiagramInfo sourceDiagram)
		{
			if (sourceDiagram == null)
				throw new ArgumentNullException("sourceDiagram");

			mDiagram = sourceDiagram;
			mItemSet = new HashSet<DiagramItem>();
			mLineSet = new HashSet<DiagramLine>();
			mItems = new List<DiagramItem>();
			mLines = new List<DiagramLine>();
		}

		public IEnumerable<DiagramItem> Items
		{
			get
			{
				foreach (DiagramItem item in mItems)
				{
					yield return item;
				}
			}
		}

		public IEnumerable<DiagramLine> Lines
		{
			get
			{
				foreach (DiagramLine line in mLines)
				{
					yield return line;
				}
			}
		}

		public void AddItem(DiagramItem item)
		{
			if (mDiagram == null)
				throw new InvalidOperationException("This fragment has been restored from serialized data and cannot be modified.");

			if (item == null)
				throw new ArgumentNullException("item");

			if (!mDiagram.Items.Contains(item))
				throw new ArgumentException("Diagram mismatch.", "item");

			// Holds only the ids added by this call, so addConnectedLines looks only at lines
			// touching new items; adding group G with members A and B gives G, A and B.
			HashSet<long> addedItemIds = new HashSet<long>();

			addItem(item, addedItemIds);
			addConnectedLines(addedItemIds);
		}

		public void AddLine(DiagramLine line)
		{
			if (mDiagram == null)
				throw new InvalidOperationException("This fragment has been restored from serialized data and cannot be modified.");

			if (line == null)
				throw new ArgumentNullException("line");

			if (!mDiagram.Lines.Contains(line))
				throw new ArgumentException("Diagram mismatch.", "line");

			addLine(line);
		}

		public byte[] GetSerializedData()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				XmlWriterSettings xws = new XmlWriterSettings();
				// The stream must stay open after the writer is disposed, because disposal flushes
				// the writer; ToArray then sees the whole document.
				xws.CloseOutput = false;
				xws.Encoding = Encoding.UTF8;
				using (XmlWriter xw = XmlWriter.Create(ms, xws))
				{
					DnaXmlSerializer serializer = new DnaXmlSerializer(xw, Guid.Empty);
					serializer.WriteItem("DiagramFragment", this);
				}

				return ms.ToArray();
			}
		}

		private void addItem(DiagramItem item, HashSet<long> addedItemIds)
		{
			if (mItemSet.Contains(item))
				return;

            mItemSet.Add(item);
            mItems.Insert(getItemIndex(item), item);

			addedItemIds.Add(item.Id);

			if (item.IsGroup)
			{
				DiagramItem subItem;
				foreach (long itemId in item.SubitemIds)
				{
					// Member ids the diagram cannot resolve are skipped. Found members recurse, so
					// nested groups are included at any depth, and the set check stops repeats.
					if (mDiagram.Items.TryGetById(itemId, out subItem))
						addItem(subItem, addedItemIds);
				}
			}
		}

		private void addLine(DiagramLine line)
		{
			if (mLineSet.Contains(line))
				return;

            mLineSet.Add(line);
            mLines.Insert(getLineIndex(line), line);
		}

		/// <summary>
		/// Returns the first position whose item sits later in the diagram's Items list. Example:
		/// diagram order X, Y, Z and mItems X, Z; adding Y finds Z at diagram index 2 &gt; 1, so Y
		/// is inserted at 1, giving X, Y, Z.
		/// </summary>
		private int getItemIndex(DiagramItem item)
		{
			var itemZIndex = mDiagram.Items.IndexOf(item);

			for (int index = 0; index < mItems.Count; index++)
				if (mDiagram.Items.IndexOf(mItems[index]) > itemZIndex)
					return index;

			return mItems.Count;
		}

		private int getLineIndex(DiagramLine line)
		{
			var itemZIndex = mDiagram.Lines.IndexOf(line);

			for (int index = 0; index < mLines.Count; index++)
				if (mDiagram.Lines.IndexOf(mLines[index]) > itemZIndex)
					return index;

			return mLines.Count;
		}

		private void addConnectedLines(HashSet<long> addedItemIds)
		{
			DiagramItem fromItem;
			DiagramItem toItem;

			foreach (DiagramLine line in mDiagram.Lines)
			{
				// A line needs one end added in this call and both ends in the fragment. Example:
				// after adding A and B, line A to B is taken; line A to C is taken only if C was
				// added earlier.
				if (addedItemIds.Contains(line.FromItemId) || addedItemIds.Contains(line.ToItemId))
				{
					if (
						mDiagram.Items.TryGetById(line.FromItemId, out fromItem) &&
						mDiagram.Items.TryGetById(line.ToItemId, out toItem) &&
						mItemSet.Contains(fromItem) &&
						mItemSet.Contains(toItem))
					{
						addLine(line);
					}
				}
			}
		}

        void IDnaSerializable.Save(IDnaSerializationContext context)
        {
            SerializationHelper.WriteItemList(context, mItems, "Items");
            SerializationHelper.WriteLineList(context, mLines, "Lines");
        }

		void IDnaSerializable.Load(IDnaDeserializationContext context)
		{
            // Forces deserialization onto the thread of ImageLibrary.Dispatcher. From any other
            // thread the method re-enters itself there synchronously and then returns.
            if (ImageLibrary.Dispatcher.Thread != Thread.CurrentThread)
            {
                ImageLibrary.Dispatcher.Invoke(new Action<IDnaDeserializationContext>(((IDnaSerializable)this).Load), context);
                return;
            }

			IList<DiagramItem> itemList = null;
			IList<DiagramLine> lineList = null;

            try
            {
                // The handler is attached only while reading, so only ids read here are remapped.
                // The finally block detaches it even if reading throws; this works because the new
                // delegate equals the attached one.
                context.MappingId += new EventHandler<MappingIdEventArgs>(context_MappingId);
                mMappedIdTables = new Dictionary<string, Dictionary<long, long>>();

                string item;
                while ((item = context.NextItem()) != null)
                {
                    switch (item)
                    {
                        case "Items":
                            itemList = SerializationHelper.ReadItemList(context, mDiagram);
                            break;
                        case "Lines":
                            lineList = SerializationHelper.ReadLineList(context, mDiagram);
                            break;
                    }
                }
            }
            finally
            {
                context.MappingId -= new EventHandler<MappingIdEventArgs>(context_MappingId);
            }

            Dictionary<long, DiagramItem> itemTable = new Dictionary<long, DiagramItem>();
            mItems = new List<DiagramItem>();
            mLines = new List<DiagramLine>();
            mItemSet = new HashSet<DiagramItem>();
            mLineSet = new HashSet<DiagramLine>();

            if (itemList != null)
            {
                foreach (DiagramItem item in itemList)
                {
                    mItems.Add(item);
                    mItemSet.Add(item);
                    // Items are indexed by their remapped Id; two items with the same Id make Add
                    // throw.
                    itemTable.Add(item.Id, item);
                }
            }

            if (lineList != null)
            {
                foreach (DiagramLine line in lineList)
                {
                    mLines.Add(line);
                    mLineSet.Add(line);
                }
            }

            // Group member ids resolve only to restored items; the lookup yields null for ids
            // outside the fragment.
            SerializationHelper.FixupGroups(mItemSet,
                id =>
                {
                    DiagramItem result;
                    if (itemTable.TryGetValue(id, out result))
                        return result;

                    return null;
                });

            SerializationHelper.FixupLines(mLineSet,
                id =>
                {
                    return itemTable.ContainsKey(id);
                });
        }

        private void context_MappingId(object sender, MappingIdEventArgs e)
        {
            Dictionary<long, long> idMappingTable;
            long id;

            var originalId = e.OriginalIdPair;
            // A zero id is passed through unchanged and never gets a new id.
            if (originalId.Value == 0)
            {
                e.NewId = e.OriginalIdPair.Value;
                e.Handled = true;
                return;
            }

            if (!mMappedIdTables.TryGetValue(e.OriginalIdPair.IdType, out idMappingTable))
            {
                idMappingTable = new Dictionary<long, long>();
                mMappedIdTables.Add(e.OriginalIdPair.IdType, idMappingTable);
            }

            // The first time an old id appears, the target's IdProvider is asked for a new one;
            // later appearances reuse it. Example: old id 7 becomes, say, 1042 for every element
            // that refers to 7.
            if (!idMappingTable.TryGetValue(e.OriginalIdPair.Value, out id))
            {
                id = mDiagram.IdProvider.NewId(e.OriginalIdPair.IdType);
                idMappingTable.Add(e.OriginalIdPair.Value, id);
            }

            e.NewId = id;
            e.Handled = true;
        }
	}
}
