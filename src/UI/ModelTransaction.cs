/*
 * One undoable step on a diagram model, for a using block: the constructor starts a named
 * transaction, Commit commits it, and disposing without a commit rolls it back.
 */
using System;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A named model transaction that is rolled back unless committed. It runs on the model's
	/// undo manager; a model without one records nothing.
	/// </summary>
	internal class ModelTransaction : IDisposable
	{
		private UndoManager mUndoManager;
		private string mName;
		private bool mFinished;

		/// <summary>
		/// Starts the transaction <paramref name="name"/> on <paramref name="model"/>.
		/// </summary>
		public ModelTransaction(IDiagramModel model, string name)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			mName = name;
			mUndoManager = model.UndoManager;
			if (mUndoManager != null)
				mUndoManager.StartTransaction(name);
		}

		/// <summary>
		/// Commits the transaction, making it one undo step; later calls do nothing.
		/// </summary>
		public void Commit()
		{
			if (mFinished)
				return;
			mFinished = true;
			if (mUndoManager != null)
				mUndoManager.CommitTransaction(mName);
		}

		/// <summary>
		/// Rolls the transaction back if it was not committed.
		/// </summary>
		public void Dispose()
		{
			if (!mFinished)
			{
				mFinished = true;
				if (mUndoManager != null)
					mUndoManager.RollbackTransaction();
			}
		}
	}
}
