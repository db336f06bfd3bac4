/*
 * Holds a detached undo history: the stored entries in their original order, plus the undo
 * position recorded when the history was taken.
 */
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class UnlinkedUndoHistory
	{
		private IStoredUndoEntry[] mEntries;
		private int mEditIndex;

		public UnlinkedUndoHistory(IStoredUndoEntry[] entries, int editIndex)
		{
			mEntries = entries;
			mEditIndex = editIndex;
		}

		public IStoredUndoEntry[] Entries
		{
			get { return mEntries; }
		}

		public int EditIndex
		{
			get { return mEditIndex; }
		}
	}
}
