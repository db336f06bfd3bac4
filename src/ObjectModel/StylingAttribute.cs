/*
 * Marks the item properties that take part in styling: automatic styling remembers the last value
 * set for new items of the same kind, copied styling is what the format painter and "reset to
 * default style" copy. StyleHelper reads the marks by reflection.
 */
using System;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// The kinds of styling a property takes part in.
	/// </summary>
	[Flags]
	internal enum StylingTypes
	{
		AutomaticStyling = 1,
		CopiedStyling = 2,
		All = AutomaticStyling | CopiedStyling,
	}

	/// <summary>
	/// Marks a property with the kinds of styling it takes part in.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	internal sealed class StylingAttribute : Attribute
	{
		private StylingTypes mStyling;

		/// <summary>
		/// Marks the property with <paramref name="styling"/>.
		/// </summary>
		public StylingAttribute(StylingTypes styling)
		{
			mStyling = styling;
		}

		/// <summary>
		/// The kinds of styling the property takes part in.
		/// </summary>
		public StylingTypes Styling
		{
			get { return mStyling; }
		}
	}

	/// <summary>
	/// Marks a read-only collection property whose edits are replayed by undo and redo.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	internal sealed class SupportsDiagramCollectionUndoAttribute : Attribute
	{
		private bool mSupportsUndo;

		/// <summary>
		/// Marks the property as taking part in undo or not.
		/// </summary>
		public SupportsDiagramCollectionUndoAttribute(bool supportsUndo)
		{
			mSupportsUndo = supportsUndo;
		}

		/// <summary>
		/// Whether the collection's edits are replayed by undo and redo.
		/// </summary>
		public bool SupportsUndo
		{
			get { return mSupportsUndo; }
		}
	}
}
