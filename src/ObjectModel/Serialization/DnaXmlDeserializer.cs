/*
 * Reads a DNA document written by DnaXmlSerializer. The document is loaded whole when the
 * deserializer is created, so RootItemName is known at once and each item's data entries can be
 * read by name in any order. Child items are visited in document order; one not read is skipped.
 * Identifiers are mapped through the MappingId event, which is shared by every item of the document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.Serialization
{
	/// <summary>
	/// Reads the root item of an XML DNA document into an <see cref="IDnaSerializable"/>.
	/// </summary>
	internal sealed class DnaXmlDeserializer
	{
		private XElement mRoot;
		private EventHandler<MappingIdEventArgs> mMappingId;

		/// <summary>
		/// Reads the document from <paramref name="reader"/>.
		/// </summary>
		public DnaXmlDeserializer(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			mRoot = XElement.Load(reader, LoadOptions.PreserveWhitespace);
		}

		/// <summary>
		/// The name of the root item, or null when the document is not a DNA document.
		/// </summary>
		public string RootItemName
		{
			get { return mRoot.Name.LocalName == DnaXmlSerializer.ItemElement ? (string)mRoot.Attribute(DnaXmlSerializer.NameAttribute) : null; }
		}

		/// <summary>
		/// Loads the root item into <paramref name="item"/>.
		/// </summary>
		public void ReadItem(IDnaSerializable item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			if (RootItemName == null)
				throw new SerializationException("The document is not a DNA document.");
			item.Load(new DeserializationContext(this, mRoot));
		}

		private IdPair mapId(object sender, IdPair original)
		{
			EventHandler<MappingIdEventArgs> handler = mMappingId;
			if (handler != null)
			{
				MappingIdEventArgs e = new MappingIdEventArgs(original);
				handler(sender, e);
				if (e.Handled)
					return new IdPair(original.IdType, e.NewId);
			}
			return original;
		}

		#region DeserializationContext (class)

		/// <summary>
		/// Reads one Item element: its Data children by name, its Item children in order.
		/// </summary>
		private class DeserializationContext : IDnaDeserializationContext
		{
			private DnaXmlDeserializer mOwner;
			private Dictionary<string, XElement> mData = new Dictionary<string, XElement>();
			private List<XElement> mItems = new List<XElement>();
			private int mCurrent = -1;

			public DeserializationContext(DnaXmlDeserializer owner, XElement item)
			{
				mOwner = owner;
				foreach (XElement child in item.Elements())
				{
					if (child.Name.LocalName == DnaXmlSerializer.DataElement)
						mData[(string)child.Attribute(DnaXmlSerializer.NameAttribute) ?? string.Empty] = child;
					else if (child.Name.LocalName == DnaXmlSerializer.ItemElement)
						mItems.Add(child);
				}
			}

			private XElement getData(string name)
			{
				XElement data;
				if (name == null || !mData.TryGetValue(name, out data))
					throw new SerializationException(string.Format(CultureInfo.InvariantCulture, "The item has no data named '{0}'.", name));
				return data;
			}

			public bool HasData(string name)
			{
				return name != null && mData.ContainsKey(name);
			}

			public string ReadString(string name)
			{
				XElement data = getData(name);
				if ((bool?)data.Attribute(DnaXmlSerializer.NullAttribute) == true)
					return null;
				return data.Value;
			}

			public bool ReadBoolean(string name)
			{
				return XmlConvert.ToBoolean(ReadString(name));
			}

			public int ReadInt32(string name)
			{
				return int.Parse(ReadString(name), NumberStyles.Integer, CultureInfo.InvariantCulture);
			}

			public long ReadInt64(string name)
			{
				return long.Parse(ReadString(name), NumberStyles.Integer, CultureInfo.InvariantCulture);
			}

			public double ReadDouble(string name)
			{
				return double.Parse(ReadString(name), NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			public Stream ReadBase64Stream(string name)
			{
				return new MemoryStream(Convert.FromBase64String(ReadString(name)), false);
			}

			public IdPair ReadMappedId(string name, IIdentifierProvider provider)
			{
				XElement data = getData(name);
				IdPair original = new IdPair((string)data.Attribute(DnaXmlSerializer.IdTypeAttribute), long.Parse(data.Value, NumberStyles.Integer, CultureInfo.InvariantCulture));
				return MapId(original, provider);
			}

			public IdPair MapId(IdPair original, IIdentifierProvider provider)
			{
				return mOwner.mapId(this, original);
			}

			public string NextItem()
			{
				if (mCurrent < mItems.Count)
					mCurrent++;
				return mCurrent < mItems.Count ? (string)mItems[mCurrent].Attribute(DnaXmlSerializer.NameAttribute) ?? string.Empty : null;
			}

			public void ReadItem(IDnaSerializable item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				if (mCurrent < 0 || mCurrent >= mItems.Count)
					throw new InvalidOperationException("NextItem has not moved to a child item.");
				item.Load(new DeserializationContext(mOwner, mItems[mCurrent]));
			}

			public event EventHandler<MappingIdEventArgs> MappingId
			{
				add { mOwner.mMappingId += value; }
				remove { mOwner.mMappingId -= value; }
			}
		}

		#endregion
	}
}
