/*
 * One undoable step on a diagram model, for a using block: the constructor starts a named
 * transaction, Commit commits it, and disposing without a commit rolls it back.
 */
using System;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A named model transaction that is rolled back unless committed.
	/// </summary>
	internal class ModelTransaction : IDisposable
	{
		private IDiagramModel mModel;
		private string mName;
		private bool mFinished;

		/// <summary>
		/// Starts the transaction <paramref name="name"/> on <paramref name="model"/>.
		/// </summary>
		public ModelTransaction(IDiagramModel model, string name)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			mModel = model;
			mName = name;
			mModel.StartTransaction(name);
		}

		/// <summary>
		/// Commits the transaction, making it one undo step.
		/// </summary>
		public void Commit()
		{
			if (mFinished)
				throw new InvalidOperationException("The transaction has already ended.");
			mFinished = true;
			mModel.CommitTransaction(mName);
		}

		/// <summary>
		/// Rolls the transaction back if it was not committed.
		/// </summary>
		public void Dispose()
		{
			if (!mFinished)
			{
				mFinished = true;
				mModel.RollbackTransaction();
			}
		}
	}
}
