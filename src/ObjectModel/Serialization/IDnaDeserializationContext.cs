/*
 * The reader side of one DNA item: data entries read by name in any order, child items read in
 * order through NextItem and ReadItem.
 */
using System;
using System.IO;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.Serialization
{
	/// <summary>
	/// Reads the data entries and child items of one item.
	/// </summary>
	internal interface IDnaDeserializationContext
	{
		/// <summary>
		/// Tells whether the item holds a data entry with this name.
		/// </summary>
		bool HasData(string name);
		/// <summary>
		/// Reads a string entry; an entry written as null gives null.
		/// </summary>
		string ReadString(string name);
		/// <summary>
		/// Reads a boolean entry.
		/// </summary>
		bool ReadBoolean(string name);
		/// <summary>
		/// Reads a 32-bit integer entry.
		/// </summary>
		int ReadInt32(string name);
		/// <summary>
		/// Reads a 64-bit integer entry.
		/// </summary>
		long ReadInt64(string name);
		/// <summary>
		/// Reads a double entry.
		/// </summary>
		double ReadDouble(string name);
		/// <summary>
		/// Returns a readable stream over the bytes of a base64 entry.
		/// </summary>
		Stream ReadBase64Stream(string name);
		/// <summary>
		/// Reads an identifier entry and maps it as <see cref="MapId"/> does.
		/// </summary>
		IdPair ReadMappedId(string name, IIdentifierProvider provider);
		/// <summary>
		/// Maps an identifier read from the document to the identifier to use: a MappingId handler
		/// decides; unhandled, the identifier is kept.
		/// </summary>
		IdPair MapId(IdPair original, IIdentifierProvider provider);
		/// <summary>
		/// Moves to the next child item and returns its name, or null after the last one. A child
		/// that is not read with ReadItem is skipped.
		/// </summary>
		string NextItem();
		/// <summary>
		/// Loads the current child item into <paramref name="item"/>.
		/// </summary>
		void ReadItem(IDnaSerializable item);
		/// <summary>
		/// Raised for every identifier mapped while the document is read.
		/// </summary>
		event EventHandler<MappingIdEventArgs> MappingId;
	}
}
