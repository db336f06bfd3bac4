/*
 * Holds one diagram's settings together with its item and line tables, and keeps the counters that
 * hand out new identifiers. Each settings setter goes through ChangeProperty, which raises a
 * ModelChangedEventArgs carrying the old and new values. ChangeDataValue uses those values to
 * apply undo and redo. SaveCore writes the settings first, then the identifier state, items and
 * lines. LoadCore reads them back on the ImageLibrary dispatcher thread, rebuilds both tables and
 * then relinks group and line references. Clone makes a deep copy by running that save and load
 * through an in-memory XML round trip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.IO;
using System.Xml;
using System.Threading;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public sealed class DiagramInfo : INotifyPropertyChanged, IChangeDataValue, ICloneable, IDnaSerializable
	{
		/// <summary>
		/// GridSize is clamped to the range 1 to 100 inclusive.
		/// </summary>
		private const int MinGridSize = 1;
		private const int MaxGridSize = 100;

		/// <summary>
		/// A new diagram starts with a white background, an 8-unit grid that is hidden, snaplines,
		/// auto styling on and a percent size of 1. Both pixel sizes start as null.
		/// </summary>
		public DiagramInfo()
		{
			mIdProvider = new DiagramIdProvider();
			mItems = new IndexingObservableCollectionTable<DiagramItem>(true);
			mLines = new IndexingObservableCollectionTable<DiagramLine>(true);

			mName = string.Empty;
			mBackgroundColor = Colors.White;
			mGridSize = 8;
			mShowGrid = false;
			mSnapMode = DiagramSnapMode.Snaplines;
			mEnableAutoStyling = true;
			mSetPercentSize = 1;
		}

		/// <summary>
		/// Shared with code that needs fresh identifiers, so that every identifier comes from this
		/// diagram's own counters.
		/// </summary>
		internal IIdentifierProvider IdProvider { get { return mIdProvider; } }

		public string Name
		{
			get { return mName; }
			set { ChangeProperty("Name", ref mName, value); }
		}

		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
			set { ChangeProperty("BackgroundColor", ref mBackgroundColor, value); }
		}

		public int GridSize
		{
			get { return mGridSize; }
			// Out-of-range values are clamped before the change check. For example, 0 becomes 1
			// and 250 becomes 100. Setting 250 while the size is already 100 therefore raises no
			// event.
			set { ChangeProperty("GridSize", ref mGridSize, Math.Min(MaxGridSize, Math.Max(MinGridSize, value))); }
		}

		public bool ShowGrid
		{
			get { return mShowGrid; }
			set { ChangeProperty("ShowGrid", ref mShowGrid, value); }
		}

		public DiagramSnapMode SnapMode
		{
			get { return mSnapMode; }
			set { ChangeProperty("SnapMode", ref mSnapMode, value); }
		}

		public bool EnableAutoStyling
		{
			get { return mEnableAutoStyling; }
			set { ChangeProperty("EnableAutoStyling", ref mEnableAutoStyling, value); }
		}

		/// <summary>
		/// SaveCore writes at most one of the three sizing values: width first, then height, then
		/// percent.
		/// </summary>
		public double? SetPixelWidth
		{
			get { return mSetPixelWidth; }
			set { ChangeProperty("SetPixelWidth", ref mSetPixelWidth, value); }
		}

		public double? SetPixelHeight
		{
			get { return mSetPixelHeight; }
			set { ChangeProperty("SetPixelHeight", ref mSetPixelHeight, value); }
		}

		public double? SetPercentSize
		{
			get { return mSetPercentSize; }
			set { ChangeProperty("SetPercentSize", ref mSetPercentSize, value); }
		}

		public IndexingObservableCollectionTable<DiagramItem> Items { get { return mItems; } }

		public IndexingObservableCollectionTable<DiagramLine> Lines { get { return mLines; } }

		/// <summary>
		/// Applies undo or redo for a property change. Changes of any other kind are ignored, and a
		/// null argument throws.
		/// </summary>
		void IChangeDataValue.ChangeDataValue(ModelChangedEventArgs e, bool undo)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			if (e.Change != ModelChange.Property)
				return;
			ModelObject.ChangePropertyValue(this, e.PropertyName, e.GetValue(undo), e.GetParam(undo), undo);
		}

		object ICloneable.Clone() { return Clone(); }

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Raises an event only when the value actually differs under the default equality
		/// comparer. The old value is kept in the event so that undo can restore it.
		/// </summary>
		private void ChangeProperty<T>(string propertyName, ref T property, T newValue)
		{
			if (!EqualityComparer<T>.Default.Equals(property, newValue))
			{
				T oldValue = property;
				property = newValue;
				this.OnPropertyChanged(propertyName, oldValue, newValue);
			}
		}

		private void OnPropertyChanged(string propertyName, object oldValue, object newValue)
		{
			this.OnPropertyChanged(new ModelChangedEventArgs(propertyName, this, oldValue, newValue));
		}

		private void OnPropertyChanged(ModelChangedEventArgs e)
		{
			if (this.mPropertyChanged != null)
				this.mPropertyChanged(this, e);
		}

		/// <summary>
		/// The event is stored in a delegate field with explicit accessors so that
		/// OnPropertyChanged can raise it with a ModelChangedEventArgs.
		/// </summary>
		private PropertyChangedEventHandler mPropertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { this.mPropertyChanged += value; }
			remove { this.mPropertyChanged -= value; }
		}

		#endregion

		#region DnaSerializable

		internal void SaveCore(IDnaSerializationContext context)
		{
			context.WriteData("Name", mName);
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("GridSize", mGridSize);
			context.WriteData("ShowGrid", mShowGrid);
			context.WriteData("SnapMode", mSnapMode.ToString());
			context.WriteData("EnableAutoStyling", mEnableAutoStyling);
			// If both a pixel width and a pixel height are set, only the width is written, and a
			// percent size is written only when neither pixel value is set.
			if (mSetPixelWidth.HasValue)
				context.WriteData("SetPixelWidth", mSetPixelWidth.Value);
			else if (mSetPixelHeight.HasValue)
				context.WriteData("SetPixelHeight", mSetPixelHeight.Value);
			else if (mSetPercentSize.HasValue)
				context.WriteData("SetPercentSize", mSetPercentSize.Value);

			context.WriteItem("IdState", mIdProvider);
			SerializationHelper.WriteItemList(context, mItems, "Items");
			SerializationHelper.WriteLineList(context, mLines, "Lines");
		}

		/// <summary>
		/// Reads data in the order SaveCore wrote it: settings first, then the IdState, Items and
		/// Lines items.
		/// </summary>
		internal void LoadCore(IDnaDeserializationContext context)
		{
			// Loading runs on the ImageLibrary dispatcher thread. Calls from any other thread are
			// re-invoked there synchronously and then return.
			if (ImageLibrary.Dispatcher.Thread != Thread.CurrentThread)
			{
				ImageLibrary.Dispatcher.Invoke(new Action<IDnaDeserializationContext>(LoadCore), context);
				return;
			}

			// These values go through the public setters, so each real change raises a change
			// event and GridSize is clamped again.
			this.Name = context.ReadString("Name");
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.GridSize = context.ReadInt32("GridSize");
			this.ShowGrid = context.ReadBoolean("ShowGrid");
			this.SnapMode = (DiagramSnapMode)Enum.Parse(typeof(DiagramSnapMode), context.ReadString("SnapMode"));
			this.EnableAutoStyling = context.ReadBoolean("EnableAutoStyling");

			// The sizing fields are written directly, so they raise no change events. When no
			// sizing value is stored, the percent size falls back to 1.
			this.mSetPixelWidth = this.mSetPixelHeight = null;
			this.mSetPercentSize = null;
			if (context.HasData("SetPixelWidth"))
				this.mSetPixelWidth = context.ReadDouble("SetPixelWidth");
			else if (context.HasData("SetPixelHeight"))
				this.mSetPixelHeight = context.ReadDouble("SetPixelHeight");
			else if (context.HasData("SetPercentSize"))
				this.mSetPercentSize = context.ReadDouble("SetPercentSize");
			else
				this.mSetPercentSize = 1;

			// First read all items and lines into temporary storage
			IList<DiagramItem> items = null;
			// Items and lines are collected before either table is touched, so the tables are only
			// replaced after the whole item loop has finished.
			IList<DiagramLine> lines = null;

			try
			{
				// The handler stays attached only while the items are read. The finally block
				// detaches it even when a read throws.
				context.MappingId += DiagramInfo_MappingId;

				string itemName;
				// Item names other than IdState, Items and Lines are passed over without being
				// read.
				while ((itemName = context.NextItem()) != null)
				{
					switch (itemName)
					{
						case "IdState":
							context.ReadItem(mIdProvider);
							break;
						case "Items":
							items = SerializationHelper.ReadItemList(context, this);
							break;
						case "Lines":
							lines = SerializationHelper.ReadLineList(context, this);
							break;
					}
				}
			}
			finally
			{
				context.MappingId -= DiagramInfo_MappingId;
			}

			// Existing contents are always discarded. If a section is absent, its table ends up
			// empty.
			this.mItems.Clear();
			if (items != null)
			{
				foreach (DiagramItem item in items)
					this.mItems.Add(item);
			}

			this.mLines.Clear();
			if (lines != null)
			{
				foreach (DiagramLine line in lines)
					this.mLines.Add(line);
			}

			// Group references are resolved by identifier against the freshly filled item table.
			// An unknown identifier resolves to null.
			SerializationHelper.FixupGroups(this.mItems,
				id =>
				{
					DiagramItem group;
					if (this.mItems.TryGetById(id, out group))
						return group;
					return null;
				});

			// Lines are checked against the identifiers that exist in the item table.
			SerializationHelper.FixupLines(this.mLines,
				id =>
				{
					return this.mItems.ContainsId(id);
				});
		}

		/// <summary>
		/// Each identifier keeps its saved value instead of being remapped, and the mapping is
		/// marked handled.
		/// </summary>
		private void DiagramInfo_MappingId(object sender, MappingIdEventArgs e)
		{
			e.NewId = e.OriginalIdPair.Value;
			e.Handled = true;
		}

		#endregion

		/// <summary>
		/// The XML is written under an element named after the type, then read back into a new
		/// DiagramInfo, so the copy keeps the same identifiers and counter state.
		/// </summary>
		public DiagramInfo Clone()
		{
			DiagramInfo result = new DiagramInfo();
			using (MemoryStream stream = new MemoryStream())
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Encoding = Encoding.UTF8;
				// Closing the writer and the reader must leave the memory stream open, because the
				// same stream is rewound and read after writing.
				settings.CloseOutput = false;
				settings.Indent = true;
				settings.IndentChars = "\t";
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				{
					DnaXmlSerializer serializer = new DnaXmlSerializer(writer, Guid.Empty);
					serializer.WriteItem(this.GetType().Name, this);
				}
				stream.Seek(0, SeekOrigin.Begin);

				XmlReaderSettings readerSettings = new XmlReaderSettings();
				readerSettings.CloseInput = false;
				using (XmlReader reader = XmlReader.Create(stream, readerSettings))
				{
					DnaXmlDeserializer ds = new DnaXmlDeserializer(reader);
					ds.ReadItem(result);
				}
			}
			return result;
		}
		
		void IDnaSerializable.Save(IDnaSerializationContext context) { this.SaveCore(context); }
		void IDnaSerializable.Load(IDnaDeserializationContext context) { this.LoadCore(context); }

		#region Fields

		private string mName;
		private Color mBackgroundColor;
		private int mGridSize;
		private bool mShowGrid;
		private DiagramSnapMode mSnapMode;
		private bool mEnableAutoStyling;
		private IndexingObservableCollectionTable<DiagramItem> mItems;
		private IndexingObservableCollectionTable<DiagramLine> mLines;
		private DiagramIdProvider mIdProvider;
		private double? mSetPixelWidth;
		private double? mSetPixelHeight;
		private double? mSetPercentSize;

		#endregion

		#region DiagramIdProvider (class)

		/// <summary>
		/// Keeps one counter per identifier type. Access is serialized by locking the dictionary.
		/// </summary>
		private class DiagramIdProvider : IIdentifierProvider, IDnaSerializable
		{
			public DiagramIdProvider()
			{
				mLastIdTable = new Dictionary<string, long>();
			}

			/// <summary>
			/// Returns the previous value for the type plus one, so the first identifier of a type
			/// is 1. For example, two calls with "item" return 1 and then 2. A null type shares its
			/// counter with the empty string.
			/// </summary>
			public long NewId(string idType)
			{
				long result;
				lock (mLastIdTable)
				{
					if (idType == null)
						idType = string.Empty;

					if (!mLastIdTable.TryGetValue(idType, out result))
						result = 0;
					++result;
					mLastIdTable[idType] = result;
				}
				return result;
			}

			/// <summary>
			/// Writes one TypeState item for each type that has been used.
			/// </summary>
			public void Save(IDnaSerializationContext context)
			{
				lock (mLastIdTable)
				{
					foreach (KeyValuePair<string, long> pair in mLastIdTable)
					{
						context.WriteItem("TypeState", new IdStateContainer() { Pair = pair });
					}
				}
			}

			/// <summary>
			/// Replaces all counters with the ones that were saved. A single container is reused
			/// for every entry.
			/// </summary>
			public void Load(IDnaDeserializationContext context)
			{
				lock (mLastIdTable)
				{
					mLastIdTable.Clear();

					IdStateContainer container = new IdStateContainer();
					// Reading stops at the first item whose name is not TypeState.
					while (context.NextItem() == "TypeState")
					{
						context.ReadItem(container);
						// Dictionary.Add throws if the same type appears twice.
						mLastIdTable.Add(container.Pair.Key, container.Pair.Value);
					}
				}
			}

			private Dictionary<string, long> mLastIdTable;

			/// <summary>
			/// Carries one type-and-last-value pair through serialization as the Type and Last data
			/// values.
			/// </summary>
			private class IdStateContainer : IDnaSerializable
			{
				public KeyValuePair<string, long> Pair;

				public void Save(IDnaSerializationContext context)
				{
					context.WriteData("Type", Pair.Key);
					context.WriteData("Last", Pair.Value);
				}

				public void Load(IDnaDeserializationContext context)
				{
					Pair = new KeyValuePair<string, long>(context.ReadString("Type"), context.ReadInt64("Last"));
				}
			}
		}

		#endregion
	}
}
