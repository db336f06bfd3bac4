/*
 * Presents one read-only, observable list for a font combo box. With recent fonts it is the recent
 * separator, the recent fonts newest first, the all-fonts separator, then the system fonts;
 * without them only the last two parts. IndexOf, the indexer, Count and the enumerator all compute
 * positions from that layout. AddRecentFont, ClearRecentFonts and trimRecentFonts raise
 * CollectionChanged with indexes in it, and a nested TypeConverter maps a display name to an entry
 * through Find.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Globalization;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Represents a collection of fonts offered to the end-user.
	/// </summary>
	/// <remarks>
	/// <b>FontItemsCollection</b> is a singleton because the free fonts are installed by default
	/// and the current font settings are stored in the application's settings, which forms an
	/// application-based persistence model.
	/// </remarks>
	public sealed class FontItemsCollection : IList<object>, INotifyCollectionChanged
	{
		// Fields
		private static readonly FontItemsCollection mInstance = new FontItemsCollection();

		private ComboBoxSeparatorItem mSystemTypefaceseparator;
		private ComboBoxSeparatorItem mRecentFontSeparator;
		private SystemTypefaceCollection mSystemTypefaces;
		/// <summary>
		/// Newest first; index 0 here is list position 1, right after the recent separator.
		/// </summary>
		private List<NamedTypeface> mRecentTypefaces;
		/// <summary>
		/// Starts at 10 and never becomes negative.
		/// </summary>
		private int mMaxRecentFonts;
		private StringToItemConverter mStringToItemConverter;

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		public static FontItemsCollection Instance
		{
			get { return mInstance; }
		}

		/// <summary>
		/// Instantiates a new <see cref="FontItemsCollection"/>.
		/// </summary>
		private FontItemsCollection()
		{
			this.mSystemTypefaceseparator = new ComboBoxSeparatorItem();
			this.mSystemTypefaceseparator.Text = Properties.Resources.FontList_AllFontsHeader;
			this.mRecentFontSeparator = new ComboBoxSeparatorItem();
			this.mRecentFontSeparator.Text = Properties.Resources.FontList_RecentFontsHeader;
			this.mSystemTypefaces = new SystemTypefaceCollection();
			this.mRecentTypefaces = new List<NamedTypeface>();
			this.mStringToItemConverter = new StringToItemConverter(this);
			this.mMaxRecentFonts = 10;
		}

		/// <summary>
		/// Gets or sets the number of maximal recent fonts.
		/// </summary>
		/// <value>The maximum number of recent fonts.</value>
		/// <exception cref="ArgumentOutOfRangeException">The value is negative.</exception>
		public int MaxRecentFonts
		{
			get { return this.mMaxRecentFonts; }
			set
			{
				// Zero is allowed, and lowering the limit trims the oldest recent fonts at once
				// and raises Remove.
				if (value < 0)
					throw new ArgumentOutOfRangeException("value", value, Properties.Resources.ArgumentOutOfRangeException_MustBeNonNegative);

				if (value != this.mMaxRecentFonts)
				{
					this.mMaxRecentFonts = value;
					this.trimRecentFonts();
				}
			}
		}

		/// <summary>
		/// Gets a converting <see cref="TypeConverter"/> to <see cref="NamedTypeface"/> from <see cref="String"/>.
		/// </summary>
		public TypeConverter FromStringConverter
		{
			get { return this.mStringToItemConverter; }
		}

		/// <summary>
		/// Gets the collection of system fonts.
		/// </summary>
		public SystemTypefaceCollection SystemTypefaces
		{
			get { return this.mSystemTypefaces; }
		}

		/// <summary>
		/// Adds the specified font as recent.
		/// </summary>
		public void AddRecentFont(NamedTypeface font)
		{
			// An index of 0 means the font is already newest and nothing changes. A later index
			// moves the font to the front, and -1 inserts it.
			int oldIndex = this.mRecentTypefaces.IndexOf(font);
			if (oldIndex > 0)
			{
				this.mRecentTypefaces.RemoveAt(oldIndex);
				this.mRecentTypefaces.Insert(0, font);
				// Positions shift by one for the separator, so a font at recent index 3 moving to
				// 0 is reported as moving from list index 4 to 1.
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, font, 1, oldIndex + 1));
			}
			else if (oldIndex == -1)
			{
				this.mRecentTypefaces.Insert(0, font);
				// The separator and the font are reported as one Add starting at position 0.
				if (this.mRecentTypefaces.Count == 1)
					// Also add the separator, count=1 ensures it was empty
					this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new object[] { this.mRecentFontSeparator, font }, 0));
				else
					this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, font, 1));
			}
			// Trimming runs after notification, so an add beyond the limit is reported as an Add
			// followed by a Remove of the oldest font.
			this.trimRecentFonts();
		}

		/// <summary>
		/// Removes all recent fonts.
		/// </summary>
		public void ClearRecentFonts()
		{
			int count = this.mRecentTypefaces.Count;
			if (count > 0)
			{
				object[] changedItems = new object[count + 1]; // separator + all typefaces
				changedItems[0] = this.mRecentFontSeparator;
				((ICollection)this.mRecentTypefaces).CopyTo(changedItems, 1);

				// Items are copied before clearing so the Remove event can list the separator and
				// every font, starting at 0.
				this.mRecentTypefaces.Clear();

				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, changedItems, 0));
			}
		}

		/// <summary>
		/// Finds the typeface with the specified <paramref name="displayName"/>.
		/// </summary>
		/// <param name="displayName">The display name of the typeface to find.</param>
		/// <returns>A <see cref="NamedTypeface"/> or <see langword="null"/> if it wasn't found.</returns>
		public NamedTypeface Find(string displayName)
		{
			// Recent fonts are searched first, and names are compared ignoring case under the
			// current culture.
			foreach (NamedTypeface recentTypeface in this.mRecentTypefaces)
				if (string.Compare(recentTypeface.DisplayName, displayName, StringComparison.CurrentCultureIgnoreCase) == 0)
					return recentTypeface;

			foreach (NamedTypeface sysTypeface in this.mSystemTypefaces)
				if (string.Compare(sysTypeface.DisplayName, displayName, StringComparison.CurrentCultureIgnoreCase) == 0)
					return sysTypeface;

			return null;
		}

		/// <summary>
		/// Trims the number of recent fonts to <see cref="MaxRecentFonts"/>.
		/// </summary>
		private void trimRecentFonts()
		{
			// For example, 12 recent fonts with a limit of 10 removes indexes 10 and 11, reported
			// from list position 11 because of the separator.
			int toRemove = this.mRecentTypefaces.Count - this.mMaxRecentFonts;
			if (toRemove > 0)
			{
				// With a limit of zero no recent font remains, so the separator is removed as well.
				if (this.mMaxRecentFonts == 0)
				{
					this.ClearRecentFonts();
					return;
				}
				NamedTypeface[] oldItems = new NamedTypeface[toRemove];
				this.mRecentTypefaces.CopyTo(this.mMaxRecentFonts, oldItems, 0, toRemove);
				this.mRecentTypefaces.RemoveRange(this.mMaxRecentFonts, toRemove);
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, this.mMaxRecentFonts + 1));
			}
		}

		/// <summary>
		/// Raises the <see cref="CollectionChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="T:NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Copied to a local so a handler unsubscribing between the check and the call cannot
			// cause a null invocation.
			NotifyCollectionChangedEventHandler handler = this.CollectionChanged;
			if (handler != null)
				handler(this, e);
		}

		#region IList Members
		#region IList<Typeface> Members
		public int IndexOf(object item)
		{
			ComboBoxSeparatorItem separator = item as ComboBoxSeparatorItem;
			NamedTypeface typeface = item as NamedTypeface;
			int index;

			// The recent separator is at 0, recent font i is at i + 1, and the system separator
			// follows at the recent count + 1.
			if (this.mRecentTypefaces.Count > 0)
			{
				if (separator != null && object.ReferenceEquals(separator, this.mRecentFontSeparator))
					return 0;
				if (typeface != null)
				{
					int index2 = this.mRecentTypefaces.IndexOf(typeface);
					if (index2 >= 0)
						return index2 + 1;
				}
				index = this.mRecentTypefaces.Count + 1;
			}
			else
				index = 0;

			if (separator != null && object.ReferenceEquals(separator, this.mSystemTypefaceseparator))
				return index;
			if (typeface != null)
			{
				int index2 = this.mSystemTypefaces.IndexOf(typeface);
				if (index2 >= 0)
					return index + index2 + 1;
			}

			// Returns -1 for anything else, including separator instances other than this
			// collection's own.
			return -1;
		}

		/// <summary>
		/// Membership changes only through the recent-font methods, so every list mutator throws.
		/// </summary>
		void IList<object>.Insert(int index, object item)
		{
			throw new NotSupportedException();
		}

		void IList<object>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public object this[int index]
		{
			get
			{
				if (this.mRecentTypefaces.Count > 0)
				{
					if (index == 0)
						return this.mRecentFontSeparator;
					else
					{
						// With 3 recent fonts, index 5 becomes 4 here, then 1 after subtracting
						// the recent fonts, which lands on system font 0.
						index--;
						if (index < this.mRecentTypefaces.Count)
							return this.mRecentTypefaces[index];
						else
							index -= this.mRecentTypefaces.Count;
					}
				}

				if (index == 0)
					return this.mSystemTypefaceseparator;

				index--;

				if (index < this.mSystemTypefaces.Count)
					return this.mSystemTypefaces[index];

				// Reached when the index is at or beyond Count.
				throw new ArgumentOutOfRangeException("index", index, Properties.Resources.ArgumentOutOfRangeException_IndexOutOfRange);
			}
		}

		object IList<object>.this[int index]
		{
			get { return this[index]; }
			set { throw new NotSupportedException(); }
		}
		#endregion
		#region ICollection<Typeface> Members
		void ICollection<object>.Add(object item)
		{
			throw new NotSupportedException();
		}

		void ICollection<object>.Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(object item)
		{
			return this.IndexOf(item) >= 0;
		}

		void ICollection<object>.CopyTo(object[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		public int Count
		{
			get
			{
				// With 3 recent and 100 system fonts this gives 105; without recent fonts it gives
				// 101.
				if (this.mRecentTypefaces.Count > 0)
					return this.mSystemTypefaces.Count + this.mRecentTypefaces.Count + 2; // + separators
				else
					return this.mSystemTypefaces.Count + 1; // + separator
			}
		}

		bool ICollection<object>.IsReadOnly
		{
			get { return true; }
		}

		bool ICollection<object>.Remove(object item)
		{
			throw new NotSupportedException();
		}
		#endregion
		#region IEnumerable<Typeface> Members
		/// <summary>
		/// Yields in the same order that the indexer and IndexOf assume.
		/// </summary>
		public IEnumerator<object> GetEnumerator()
		{
			if (this.mRecentTypefaces.Count > 0)
			{
				yield return this.mRecentFontSeparator;
				// The foreach casts each entry to Typeface, so an entry that is not one throws
				// InvalidCastException.
				foreach (Typeface font in this.mRecentTypefaces)
					yield return font;
			}

			yield return this.mSystemTypefaceseparator;
			foreach (Typeface font in this.mSystemTypefaces)
				yield return font;
		}
		#endregion
		#region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion
		#endregion

		/// <summary>
		/// Turns a display name into an entry by calling the owner's Find; a name with no match
		/// converts to null rather than throwing.
		/// </summary>
		private class StringToItemConverter : TypeConverter
		{
			private FontItemsCollection mOwner;

			public StringToItemConverter(FontItemsCollection owner)
			{
				this.mOwner = owner;
			}

			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				if (sourceType == typeof(string))
					return true;

				return false;
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				// Non-string values also yield null instead of throwing.
				string str = value as string;
				if (str != null)
					return this.mOwner.Find(str);

				return null;
			}
		}
		#region INotifyCollectionChanged Members
		public event NotifyCollectionChangedEventHandler CollectionChanged;
		#endregion
	}
}
