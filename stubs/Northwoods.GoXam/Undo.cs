// Stands in for Northwoods GoXam (Northwoods.GoXam.Model undo support): a plain undo manager that
// groups model changes into compound edits per transaction and replays them on undo/redo.
using System.Collections.Generic;

namespace Northwoods.GoXam.Model
{
	/// <summary>An edit that can be undone and redone.</summary>
	public interface IUndoableEdit
	{
		bool CanUndo();
		bool CanRedo();
		void Undo();
		void Redo();
	}

	/// <summary>Records model changes in transactions and undoes/redoes whole transactions.</summary>
	public class UndoManager
	{
		private readonly List<IUndoableEdit> mCompoundEdits = new List<IUndoableEdit>();
		private readonly List<System.Action> mBeforeCommit = new List<System.Action>();
		private int mTransactionLevel;
		private bool mIsUndoingRedoing;

		/// <summary>Creates an empty manager.</summary>
		public UndoManager()
		{
			UndoEditIndex = -1;
		}

		/// <summary>Name of the outermost open transaction, or null.</summary>
		public string CurrentTransactionName
		{
			get { return (mTransactionLevel > 0 && CurrentEdit != null) ? CurrentEdit.Name : null; }
		}

		/// <summary>True while Undo or Redo (or a rollback) is replaying edits.</summary>
		public bool IsUndoingRedoing { get { return mIsUndoingRedoing; } }

		/// <summary>The compound edit collecting the changes of the open transaction.</summary>
		public CompoundEdit CurrentEdit { get; set; }

		/// <summary>All finished compound edits, oldest first.</summary>
		public IList<IUndoableEdit> CompoundEdits { get { return mCompoundEdits; } }

		/// <summary>Index in CompoundEdits of the edit Undo would undo; -1 when there is none.</summary>
		public int UndoEditIndex { get; protected set; }

		/// <summary>Nesting depth of open transactions.</summary>
		public int TransactionLevel { get { return mTransactionLevel; } }

		/// <summary>The edit Undo would undo, or null.</summary>
		public IUndoableEdit EditToUndo
		{
			get { return (UndoEditIndex >= 0 && UndoEditIndex < mCompoundEdits.Count) ? mCompoundEdits[UndoEditIndex] : null; }
		}

		/// <summary>The edit Redo would redo, or null.</summary>
		public IUndoableEdit EditToRedo
		{
			get { return (UndoEditIndex + 1 >= 0 && UndoEditIndex + 1 < mCompoundEdits.Count) ? mCompoundEdits[UndoEditIndex + 1] : null; }
		}

		/// <summary>Opens a (possibly nested) transaction; the outermost one names the edit.</summary>
		public bool StartTransaction(string tname)
		{
			if (mTransactionLevel == 0)
			{
				CurrentEdit = new CompoundEdit { Name = tname };
			}
			mTransactionLevel++;
			return true;
		}

		/// <summary>Closes a transaction; closing the outermost one stores its edit for undo.</summary>
		public bool CommitTransaction(string tname)
		{
			if (mTransactionLevel <= 0)
			{
				return false;
			}
			// the actions run while the transaction is still open, so their changes are recorded in it
			if (mTransactionLevel == 1) runBeforeCommit();
			mTransactionLevel--;
			if (mTransactionLevel > 0)
			{
				return true;
			}
			CompoundEdit edit = CurrentEdit;
			CurrentEdit = null;
			if (edit == null || edit.Edits.Count == 0)
			{
				return false;
			}
			if (tname != null)
			{
				edit.Name = tname;
			}
			edit.IsComplete = true;
			// A new edit drops the edits that were undone and not redone.
			while (mCompoundEdits.Count > UndoEditIndex + 1)
			{
				mCompoundEdits.RemoveAt(mCompoundEdits.Count - 1);
			}
			mCompoundEdits.Add(edit);
			UndoEditIndex = mCompoundEdits.Count - 1;
			return true;
		}

		/// <summary>Closes a transaction; closing the outermost one undoes and drops its changes.</summary>
		public bool RollbackTransaction()
		{
			if (mTransactionLevel <= 0)
			{
				return false;
			}
			mTransactionLevel--;
			if (mTransactionLevel > 0)
			{
				return true;
			}
			mBeforeCommit.Clear();
			CompoundEdit edit = CurrentEdit;
			CurrentEdit = null;
			if (edit != null)
			{
				replay(edit, true);
			}
			return true;
		}

		/// <summary>True when there is a finished edit to undo and no transaction is open.</summary>
		public bool CanUndo()
		{
			IUndoableEdit edit = EditToUndo;
			return mTransactionLevel == 0 && !mIsUndoingRedoing && edit != null && edit.CanUndo();
		}

		/// <summary>Undoes EditToUndo and moves UndoEditIndex back.</summary>
		public void Undo()
		{
			if (!CanUndo())
			{
				return;
			}
			IUndoableEdit edit = EditToUndo;
			UndoEditIndex--;
			replay(edit, true);
		}

		/// <summary>True when there is an undone edit to redo and no transaction is open.</summary>
		public bool CanRedo()
		{
			IUndoableEdit edit = EditToRedo;
			return mTransactionLevel == 0 && !mIsUndoingRedoing && edit != null && edit.CanRedo();
		}

		/// <summary>Redoes EditToRedo and moves UndoEditIndex forward.</summary>
		public void Redo()
		{
			if (!CanRedo())
			{
				return;
			}
			IUndoableEdit edit = EditToRedo;
			UndoEditIndex++;
			replay(edit, false);
		}

		/// <summary>Forgets all edits and open transactions.</summary>
		public void Clear()
		{
			mCompoundEdits.Clear();
			UndoEditIndex = -1;
			CurrentEdit = null;
			mTransactionLevel = 0;
			mBeforeCommit.Clear();
		}

		/// <summary>Runs action just before the outermost open transaction commits (once, however
		/// often it is asked for), once the replay is over while undo or redo replays, or now; a
		/// rollback drops what its transaction asked for.</summary>
		internal void beforeCommit(System.Action action)
		{
			if (mTransactionLevel == 0 && !mIsUndoingRedoing) action();
			else if (!mBeforeCommit.Contains(action)) mBeforeCommit.Add(action);
		}

		private void runBeforeCommit()
		{
			while (mBeforeCommit.Count > 0)
			{
				System.Action action = mBeforeCommit[0];
				mBeforeCommit.RemoveAt(0);
				action();
			}
		}

		/// <summary>Records a model change in the current compound edit; changes outside a
		/// transaction or made by undo/redo are not recorded.</summary>
		internal void HandleModelChanged(ModelChangedEventArgs e)
		{
			if (mIsUndoingRedoing || e == null || mTransactionLevel == 0 || CurrentEdit == null)
			{
				return;
			}
			CurrentEdit.Edits.Add(e);
		}

		private void replay(IUndoableEdit edit, bool undo)
		{
			bool old = mIsUndoingRedoing;
			mIsUndoingRedoing = true;
			try
			{
				if (undo)
				{
					edit.Undo();
				}
				else
				{
					edit.Redo();
				}
			}
			finally
			{
				mIsUndoingRedoing = old;
			}
			if (!old) runBeforeCommit();
		}

		/// <summary>The edits of one transaction, undone in reverse and redone in order.</summary>
		public class CompoundEdit : IUndoableEdit
		{
			private readonly List<IUndoableEdit> mEdits = new List<IUndoableEdit>();

			/// <summary>Transaction name shown in undo lists.</summary>
			public string Name { get; set; }

			/// <summary>True once the transaction was committed.</summary>
			public bool IsComplete { get; set; }

			/// <summary>The recorded edits, oldest first.</summary>
			public IList<IUndoableEdit> Edits { get { return mEdits; } }

			/// <summary>True once committed; edits that cannot be undone are skipped.</summary>
			public bool CanUndo() { return IsComplete; }

			/// <summary>True once committed; edits that cannot be redone are skipped.</summary>
			public bool CanRedo() { return IsComplete; }

			public void Undo()
			{
				for (int i = mEdits.Count - 1; i >= 0; i--)
				{
					if (mEdits[i] != null && mEdits[i].CanUndo()) mEdits[i].Undo();
				}
			}

			public void Redo()
			{
				foreach (IUndoableEdit e in mEdits)
				{
					if (e != null && e.CanRedo()) e.Redo();
				}
			}
		}
	}
}
