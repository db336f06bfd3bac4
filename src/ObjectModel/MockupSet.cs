/*
 * Holds a mockup's diagrams, page setup and export-all path, and saves and loads them through a
 * DNA serialization context. Saving writes the path, then the diagram list, then the page setup.
 * Loading reads the path first, then walks the remaining items by name, so the list and the page
 * setup may come in either order and the switch ignores other names. Loading always runs on the
 * image library's dispatcher thread; called from any other thread, it re-invokes itself there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// Represents all the diagrams and other information about a Mockup.
	/// </summary>
	/// <remarks>
	/// The implementation does not provide any type information, instead 
	/// serializing members in an intuitive order. Arbitrary DNA documents
	/// can be read into a <see cref="MockupSet"/>. However, the implementation
	/// does not currently preserve unrecognized data from the document, and
	/// saves only the elements that are members of this class.
	/// </remarks>
	partial class MockupSet : NotifyPropertyChanged, IDnaSerializable
	{
		public MockupSet()
		{
			mDiagrams = new ObservableCollection<DiagramInfo>();
			mPageSetup = PageSetupInfo.CreateDefaultPageSetup();
		}

		/// <summary>
		/// Both collections are exposed as fixed references; callers change their contents, not the
		/// instances.
		/// </summary>
		public ObservableCollection<DiagramInfo> Diagrams { get { return mDiagrams; } }
		public PageSetupInfo PageSetup { get { return mPageSetup; } }
		public string ExportAllPath
		{
			get { return mExportAllPath; }
			set { mExportAllPath = value; }
		}

		string mExportAllPath;
		PageSetupInfo mPageSetup;

		#region IDnaSerializable Members

		internal void SaveCore(IDnaSerializationContext context)
		{
			context.WriteData("ExportAllPath", mExportAllPath);
			SerializationHelper.WriteHomogenousList<DiagramInfo>(context,
				mDiagrams, "Diagrams", "Diagram");
			context.WriteItem("PageSetup", mPageSetup);
		}

		internal void LoadCore(IDnaDeserializationContext context)
		{
			// Dispatcher.Invoke is synchronous, so the caller still returns only after the load
			// has finished on the dispatcher thread.
			if (ImageLibrary.Dispatcher.Thread != Thread.CurrentThread)
			{
				ImageLibrary.Dispatcher.Invoke(new Action<IDnaDeserializationContext>(LoadCore), context);
				return;
			}
			
			mExportAllPath = context.ReadString("ExportAllPath");
			IList<DiagramInfo> diagrams = null;
			string itemName;
			while ((itemName = context.NextItem()) != null)
			{
				switch (itemName)
				{
					case "Diagrams":
						diagrams = SerializationHelper.ReadHomogenousList<DiagramInfo>(context,
							"Diagram");
						break;
					case "PageSetup":
						// Reads into the existing PageSetupInfo, so the PageSetup reference stays
						// the same across a load.
						context.ReadItem(mPageSetup);
						break;
				}
			}

			// The same collection is cleared and refilled only after all items are read. If the
			// document has no Diagrams item, the set ends up with no diagrams.
			mDiagrams.Clear();
			if (diagrams != null)
				foreach (DiagramInfo info in diagrams)
					mDiagrams.Add(info);
		}

		void IDnaSerializable.Save(IDnaSerializationContext context)
		{
			SaveCore(context);
		}

		void IDnaSerializable.Load(IDnaDeserializationContext context)
		{
			LoadCore(context);
		}
		#endregion
	}
}
