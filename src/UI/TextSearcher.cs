/*
 * Matches a search filter against several texts of one entry (name, category, tags). The filter
 * is split into words; an entry matches when every word occurs in at least one of its texts.
 */
using System;
using System.Collections.Generic;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Collects the texts of one entry and tells whether they match the filter.
	/// </summary>
	internal interface IMultiTextMatcher
	{
		/// <summary>Adds one text of the entry; null is ignored.</summary>
		void AddMatchText(string text);

		/// <summary>True while some filter word is still unmatched, so more text can change the answer.</summary>
		bool CanMatch { get; }

		/// <summary>True when every filter word occurs in an added text.</summary>
		bool Matches { get; }
	}

	/// <summary>
	/// A search filter split into words.
	/// </summary>
	internal class TextSearcher
	{
		private static readonly char[] mSeparators = new char[] { ' ', '\t', '\r', '\n', ',', ';' };
		private string[] mWords;
		private StringComparison mComparison;

		/// <summary>
		/// Creates a searcher for <paramref name="filter"/>; an empty filter matches everything.
		/// </summary>
		public TextSearcher(string filter, bool ignoreCase)
		{
			mWords = (filter ?? string.Empty).Split(mSeparators, StringSplitOptions.RemoveEmptyEntries);
			mComparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
		}

		/// <summary>
		/// Creates a matcher for one entry.
		/// </summary>
		public IMultiTextMatcher CreateMultiMatcher()
		{
			return new MultiTextMatcher(this);
		}

		private class MultiTextMatcher : IMultiTextMatcher
		{
			private TextSearcher mSearcher;
			private bool[] mFound;
			private int mRemaining;

			public MultiTextMatcher(TextSearcher searcher)
			{
				mSearcher = searcher;
				mFound = new bool[searcher.mWords.Length];
				mRemaining = mFound.Length;
			}

			public void AddMatchText(string text)
			{
				if (string.IsNullOrEmpty(text))
					return;
				for (int i = 0; i < mFound.Length; i++)
				{
					if (!mFound[i] && text.IndexOf(mSearcher.mWords[i], mSearcher.mComparison) >= 0)
					{
						mFound[i] = true;
						mRemaining--;
					}
				}
			}

			public bool CanMatch
			{
				get { return mRemaining > 0; }
			}

			public bool Matches
			{
				get { return mRemaining == 0; }
			}
		}
	}
}
