/*
 * An object that writes itself to, and reads itself back from, one item of a DNA document.
 */
namespace Ralbevio.LannoRex.Sketch.ObjectModel.Serialization
{
	/// <summary>
	/// Implemented by objects stored as an item of a DNA document.
	/// </summary>
	internal interface IDnaSerializable
	{
		/// <summary>
		/// Writes the object's data entries and child items into the item being written.
		/// </summary>
		void Save(IDnaSerializationContext context);

		/// <summary>
		/// Reads the object's state back from the item being read.
		/// </summary>
		void Load(IDnaDeserializationContext context);
	}
}
