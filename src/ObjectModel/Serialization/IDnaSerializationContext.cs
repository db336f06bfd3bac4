/*
 * The writer side of one DNA item: named data entries and named child items, in the order written.
 */
using System.IO;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.Serialization
{
	/// <summary>
	/// Writes the data entries and child items of one item.
	/// </summary>
	internal interface IDnaSerializationContext
	{
		/// <summary>
		/// Writes a string entry; null is kept as null.
		/// </summary>
		void WriteData(string name, string value);
		/// <summary>
		/// Writes a boolean entry.
		/// </summary>
		void WriteData(string name, bool value);
		/// <summary>
		/// Writes a 32-bit integer entry in the invariant culture.
		/// </summary>
		void WriteData(string name, int value);
		/// <summary>
		/// Writes a 64-bit integer entry in the invariant culture.
		/// </summary>
		void WriteData(string name, long value);
		/// <summary>
		/// Writes a double entry in the invariant culture so that it reads back exactly.
		/// </summary>
		void WriteData(string name, double value);
		/// <summary>
		/// Writes an identifier entry (type and value), read back through ReadMappedId.
		/// </summary>
		void WriteData(string name, IdPair value);
		/// <summary>
		/// Writes a child item named <paramref name="name"/> holding what <paramref name="item"/> saves.
		/// </summary>
		void WriteItem(string name, IDnaSerializable item);
		/// <summary>
		/// Returns a stream whose bytes become a base64 data entry when it is disposed; disposing
		/// it again does nothing.
		/// </summary>
		Stream GetBase64DataStream(string name);
	}
}
