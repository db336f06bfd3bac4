/*
 * Writes a DNA document as XML. The root item and every child item is an Item element with a Name
 * attribute; data entries are Data elements with a Name attribute and the value as text, or a Null
 * attribute for a null string. Identifier entries carry their type in an IdType attribute. Numbers
 * use the invariant culture, doubles in a form that reads back exactly. A carriage return is
 * written as a character reference so that XML line-end handling keeps it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.Serialization
{
	/// <summary>
	/// Writes an <see cref="IDnaSerializable"/> as the root item of an XML DNA document.
	/// </summary>
	internal sealed class DnaXmlSerializer
	{
		internal const string ItemElement = "Item";
		internal const string DataElement = "Data";
		internal const string NameAttribute = "Name";
		internal const string NullAttribute = "Null";
		internal const string IdTypeAttribute = "IdType";
		internal const string DocumentIdAttribute = "DocumentId";

		private XmlWriter mWriter;
		private Guid mDocumentId;

		/// <summary>
		/// Creates a serializer writing to <paramref name="writer"/>; the document id is stored on the
		/// root item.
		/// </summary>
		public DnaXmlSerializer(XmlWriter writer, Guid documentId)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			mWriter = writer;
			mDocumentId = documentId;
		}

		/// <summary>
		/// Writes the whole document: a root item named <paramref name="rootName"/> holding what
		/// <paramref name="item"/> saves.
		/// </summary>
		public void WriteItem(string rootName, IDnaSerializable item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			mWriter.WriteStartDocument();
			mWriter.WriteStartElement(ItemElement);
			mWriter.WriteAttributeString(NameAttribute, rootName);
			mWriter.WriteAttributeString(DocumentIdAttribute, mDocumentId.ToString());
			item.Save(new SerializationContext(mWriter));
			mWriter.WriteEndElement();
			mWriter.WriteEndDocument();
			mWriter.Flush();
		}

		/// <summary>
		/// Formats a double in the invariant culture so that parsing it gives the same value.
		/// </summary>
		internal static string FormatDouble(double value)
		{
			string text = value.ToString("R", CultureInfo.InvariantCulture);
			if (!double.IsNaN(value) && double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) != value)
				text = value.ToString("G17", CultureInfo.InvariantCulture);
			return text;
		}

		#region SerializationContext (class)

		/// <summary>
		/// Writes the entries of the item whose start element was just written.
		/// </summary>
		private class SerializationContext : IDnaSerializationContext
		{
			private XmlWriter mWriter;

			public SerializationContext(XmlWriter writer)
			{
				mWriter = writer;
			}

			public void WriteData(string name, string value)
			{
				mWriter.WriteStartElement(DataElement);
				mWriter.WriteAttributeString(NameAttribute, name);
				if (value == null)
				{
					mWriter.WriteAttributeString(NullAttribute, "true");
				}
				else
				{
					int start = 0;
					for (int i = 0; i < value.Length; i++)
					{
						if (value[i] == '\r')
						{
							mWriter.WriteString(value.Substring(start, i - start));
							mWriter.WriteCharEntity('\r');
							start = i + 1;
						}
					}
					mWriter.WriteString(value.Substring(start));
				}
				mWriter.WriteEndElement();
			}

			public void WriteData(string name, bool value)
			{
				WriteData(name, XmlConvert.ToString(value));
			}

			public void WriteData(string name, int value)
			{
				WriteData(name, value.ToString(CultureInfo.InvariantCulture));
			}

			public void WriteData(string name, long value)
			{
				WriteData(name, value.ToString(CultureInfo.InvariantCulture));
			}

			public void WriteData(string name, double value)
			{
				WriteData(name, FormatDouble(value));
			}

			public void WriteData(string name, IdPair value)
			{
				mWriter.WriteStartElement(DataElement);
				mWriter.WriteAttributeString(NameAttribute, name);
				if (value.IdType != null)
					mWriter.WriteAttributeString(IdTypeAttribute, value.IdType);
				mWriter.WriteString(value.Value.ToString(CultureInfo.InvariantCulture));
				mWriter.WriteEndElement();
			}

			public void WriteItem(string name, IDnaSerializable item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				mWriter.WriteStartElement(ItemElement);
				mWriter.WriteAttributeString(NameAttribute, name);
				item.Save(new SerializationContext(mWriter));
				mWriter.WriteEndElement();
			}

			public Stream GetBase64DataStream(string name)
			{
				return new Base64DataStream(this, name);
			}
		}

		#endregion

		#region Base64DataStream (class)

		/// <summary>
		/// Collects bytes in memory and writes them as one base64 entry on the first dispose.
		/// </summary>
		private class Base64DataStream : MemoryStream
		{
			private SerializationContext mContext;
			private string mName;

			public Base64DataStream(SerializationContext context, string name)
			{
				mContext = context;
				mName = name;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && mContext != null)
				{
					SerializationContext context = mContext;
					mContext = null;
					context.WriteData(mName, Convert.ToBase64String(ToArray()));
				}
				base.Dispose(disposing);
			}
		}

		#endregion
	}
}
