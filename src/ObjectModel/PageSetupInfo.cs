/*
 * Holds a page's width, height, four margins and orientation, and keeps them in one validated,
 * observable object. Each integer setter refuses writes once the object is locked, range-checks
 * the value to 0..32760 and raises PropertyChanged only when the value differs. Lock is one-way;
 * no member unlocks the object. GetSerializedData writes the values as XML under a "PageSetup"
 * root through the Dna serializer, and Reconstruct reads such a string back into a new, unlocked
 * instance. Both paths go through the IDnaSerializable Save and Load members, so their key names
 * must stay in step.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Markup;
using System.Xml;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public class PageSetupInfo : INotifyPropertyChanged, IDnaSerializable
	{
		#region Fields

		/// <summary>
		/// The property setters lock-check and range-check writes to these fields, but Load and
		/// Clone assign them directly.
		/// </summary>
		private int mPageWidth;
		private int mPageHeight;
		private int mLeftMargin;
		private int mTopMargin;
		private int mRightMargin;
		private int mBottomMargin;
		private bool mIsLandscape;
		/// <summary>
		/// Only Lock sets this, and no member clears it. Clone does not copy it, so a clone of a
		/// locked object can be edited.
		/// </summary>
		private bool mIsLocked;

		#endregion

		#region Constructor

		/// <summary>
		/// The object initializer runs the public setters, so each default value passes checkRange.
		/// The instance is still unlocked and has no subscribers at this point.
		/// </summary>
		internal static PageSetupInfo CreateDefaultPageSetup()
		{
			return new PageSetupInfo
			{
				PageWidth = 12240,
				PageHeight = 15840,
				LeftMargin = 720,
				TopMargin = 720,
				RightMargin = 720,
				BottomMargin = 720,
			};
		}

		/// <summary>
		/// If the root item is not "PageSetup", this returns a new instance with every size at 0
		/// and landscape off, rather than throwing.
		/// </summary>
		internal static PageSetupInfo Reconstruct(string serializedData)
		{
			using (StringReader reader = new StringReader(serializedData))
			{
				using (XmlReader xmlReader = XmlReader.Create(reader))
				{
					DnaXmlDeserializer deserializer = new DnaXmlDeserializer(xmlReader);
					PageSetupInfo pageSetup = new PageSetupInfo();
					if (deserializer.RootItemName == "PageSetup")
					{
						deserializer.ReadItem(pageSetup);
					}
					return pageSetup;
				}
			}
		}

		#endregion

		#region Public interface

		public bool IsLocked
		{
			get { return mIsLocked; }
		}

		public int PageWidth
		{
			get
			{
				return mPageWidth;
			}

			// checkLocked runs before the equality test, so a locked object throws even when the
			// value is unchanged. An equal value skips both the range check and the event. The
			// range is inclusive: 32760 is accepted, and 32761 throws ArgumentOutOfRangeException
			// with the field unchanged.
			set
			{
				checkLocked();
				if (value != mPageWidth)
				{
					checkRange(value, 0, 32760);
					mPageWidth = value;
					OnPropertyChanged("PageWidth");
				}
			}
		}

		public int PageHeight
		{
			get
			{
				return mPageHeight;
			}

			set
			{
				checkLocked();
				if (value != mPageHeight)
				{
					checkRange(value, 0, 32760);
					mPageHeight = value;
					OnPropertyChanged("PageHeight");
				}
			}
		}

		public int LeftMargin
		{
			get
			{
				return mLeftMargin;
			}

			set
			{
				checkLocked();
				if (value != mLeftMargin)
				{
					checkRange(value, 0, 32760);
					mLeftMargin = value;
					OnPropertyChanged("LeftMargin");
				}
			}
		}

		public int TopMargin
		{
			get
			{
				return mTopMargin;
			}

			set
			{
				checkLocked();
				if (value != mTopMargin)
				{
					checkRange(value, 0, 32760);
					mTopMargin = value;
					OnPropertyChanged("TopMargin");
				}
			}
		}

		public int RightMargin
		{
			get
			{
				return mRightMargin;
			}

			set
			{
				checkLocked();
				if (value != mRightMargin)
				{
					checkRange(value, 0, 32760);
					mRightMargin = value;
					OnPropertyChanged("RightMargin");
				}
			}
		}

		public int BottomMargin
		{
			get
			{
				return mBottomMargin;
			}

			set
			{
				checkLocked();
				if (value != mBottomMargin)
				{
					checkRange(value, 0, 32760);
					mBottomMargin = value;
					OnPropertyChanged("BottomMargin");
				}
			}
		}

		public bool IsLandscape
		{
			get
			{
				return mIsLandscape;
			}

			// Only the flag is stored; changing it does not swap PageWidth and PageHeight.
			set
			{
				checkLocked();
				if (value != mIsLandscape)
				{
					mIsLandscape = value;
					OnPropertyChanged("IsLandscape");
				}
			}
		}

		/// <summary>
		/// Assigns the private fields directly, so no range checks or events run, and the copy
		/// starts with no PropertyChanged subscribers.
		/// </summary>
		public PageSetupInfo Clone()
		{
			return new PageSetupInfo
			{
				mPageWidth = mPageWidth,
				mPageHeight = mPageHeight,
				mLeftMargin = mLeftMargin,
				mTopMargin = mTopMargin,
				mRightMargin = mRightMargin,
				mBottomMargin = mBottomMargin,
				mIsLandscape = mIsLandscape,
			};
		}

		#endregion

		#region Internal members

		/// <summary>
		/// The using block disposes the XmlWriter before sb.ToString is read, so all written XML is
		/// flushed into the builder. The "PageSetup" name must match the root check in Reconstruct.
		/// </summary>
		internal string GetSerializedData()
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb))
			{
				DnaXmlSerializer serializer = new DnaXmlSerializer(writer, Guid.Empty);
				serializer.WriteItem("PageSetup", this);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Calling this again on a locked object does nothing, so IsLocked is raised only once.
		/// </summary>
		internal void Lock()
		{
			if (!IsLocked)
			{
				mIsLocked = true;
				OnPropertyChanged("IsLocked");
			}
		}

		#endregion

		#region Private implementation

		private void checkLocked()
		{
			if (mIsLocked)
			{
				throw new InvalidOperationException(Resources.InvalidOperationException_CannotModifyLockedInfo);
			}
		}

		/// <summary>
		/// Both bounds are inclusive. The message is formatted in the current culture with min and
		/// max filled in.
		/// </summary>
		private static void checkRange<T>(T value, T min, T max) where T : struct, IComparable<T>
		{
			if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
			{
				throw new ArgumentOutOfRangeException("value", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentOutOfRangeException_MinMax, min, max));
			}
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		private void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#endregion

		#region IDnaSerializable Members

		/// <summary>
		/// The key names written here are the ones Load reads back; renaming one side breaks
		/// round-tripping.
		/// </summary>
		void IDnaSerializable.Save(IDnaSerializationContext context)
		{
			context.WriteData("PageWidth", mPageWidth);
			context.WriteData("PageHeight", mPageHeight);
			context.WriteData("LeftMargin", mLeftMargin);
			context.WriteData("TopMargin", mTopMargin);
			context.WriteData("RightMargin", mRightMargin);
			context.WriteData("BottomMargin", mBottomMargin);
			context.WriteData("IsLandscape", mIsLandscape);
		}

		/// <summary>
		/// Throws on a locked object before any field changes. Values are taken as read, without
		/// checkRange. A single PropertyChanged with an empty name follows, which by
		/// INotifyPropertyChanged convention signals that all properties changed.
		/// </summary>
		void IDnaSerializable.Load(IDnaDeserializationContext context)
		{
			checkLocked();
			mPageWidth = context.ReadInt32("PageWidth");
			mPageHeight = context.ReadInt32("PageHeight");
			mLeftMargin = context.ReadInt32("LeftMargin");
			mTopMargin = context.ReadInt32("TopMargin");
			mRightMargin = context.ReadInt32("RightMargin");
			mBottomMargin = context.ReadInt32("BottomMargin");
			mIsLandscape = context.ReadBoolean("IsLandscape");
			OnPropertyChanged(string.Empty);
		}

		#endregion
	}
}
