/*
 * The clip-art library: a fixed catalogue of images, each with a display name, a category, tags and
 * the file name under which files and the clipboard store it. The images are the XAML drawings in
 * ImageLibrary/<file name>.xaml, built into the assembly as resources. They are loaded one at a
 * time on the dispatcher given to SetDispatcher, because image sources belong to the thread that
 * makes them and all model loading runs on that thread. Each image raises ImageInitializing and
 * then ImageInitializationProgress; ImageInitializationFinished follows the last one.
 * FinishImageLoading loads whatever is left at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// The clip-art library.
	/// </summary>
	public static class ImageLibrary
	{
		private static Dispatcher mDispatcher;
		private static bool mAreImagesInitialized;

		/// <summary>
		/// The thread that loads the library images, and on which documents are loaded.
		/// </summary>
		public static Dispatcher Dispatcher
		{
			get { return mDispatcher; }
		}

		/// <summary>
		/// True once every library image is loaded.
		/// </summary>
		public static bool AreImagesInitialized
		{
			get { return mAreImagesInitialized; }
		}

		/// <summary>
		/// The loaded library images, in catalogue order.
		/// </summary>
		public static IList<ImageSource> Images
		{
			get { return Catalog.ReadOnlyImages; }
		}

		/// <summary>
		/// Raised on the library thread for each image as it is loaded, before it is listed.
		/// </summary>
		public static event EventHandler<ImageInitializingEventArgs> ImageInitializing;

		/// <summary>
		/// Raised on the library thread after each image is listed, with its index and the total.
		/// </summary>
		public static event EventHandler<ImageInitializationProgressEventArgs> ImageInitializationProgress;

		/// <summary>
		/// Raised on the library thread once every image is loaded.
		/// </summary>
		public static event EventHandler ImageInitializationFinished;

		/// <summary>
		/// Sets the library thread and starts loading the images there in the background.
		/// </summary>
		public static void SetDispatcher(Dispatcher dispatcher)
		{
			if (dispatcher == null)
				throw new ArgumentNullException("dispatcher");
			mDispatcher = dispatcher;
			dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(loadNextImage));
		}

		/// <summary>
		/// Loads every image not loaded yet, on the library thread, and returns when done.
		/// </summary>
		public static void FinishImageLoading()
		{
			if (mDispatcher != null && !mDispatcher.CheckAccess())
			{
				mDispatcher.Invoke(new Action(FinishImageLoading));
				return;
			}
			while (Catalog.LoadNext(raiseInitializing, raiseProgress))
			{
			}
			finish();
		}

		/// <summary>
		/// The display name of a library image, or null for any other image.
		/// </summary>
		public static string GetLibraryName(ImageSource image)
		{
			Catalog.Entry entry = Catalog.Find(image);
			return entry != null ? entry.Name : null;
		}

		/// <summary>
		/// The category of a library image, or null for any other image.
		/// </summary>
		public static string GetLibraryCategory(ImageSource image)
		{
			Catalog.Entry entry = Catalog.Find(image);
			return entry != null ? entry.Category : null;
		}

		/// <summary>
		/// The search tags of a library image; none for any other image.
		/// </summary>
		public static IEnumerable<string> GetLibraryTagList(ImageSource image)
		{
			Catalog.Entry entry = Catalog.Find(image);
			return entry != null ? entry.Tags : new string[0];
		}

		/// <summary>
		/// The file name a library image is stored under, or null for any other image.
		/// </summary>
		public static string GetLibraryFileName(ImageSource image)
		{
			Catalog.Entry entry = Catalog.Find(image);
			return entry != null ? entry.FileName : null;
		}

		/// <summary>
		/// The library image stored under the file name (case-insensitive), or null.
		/// </summary>
		public static ImageSource FindImageByFileName(string fileName)
		{
			FinishImageLoading();
			return Catalog.FindByFileName(fileName);
		}

		private static void loadNextImage()
		{
			if (Catalog.LoadNext(raiseInitializing, raiseProgress))
				mDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(loadNextImage));
			else
				finish();
		}

		private static void finish()
		{
			if (mAreImagesInitialized)
				return;
			mAreImagesInitialized = true;
			EventHandler handler = ImageInitializationFinished;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}

		private static void raiseInitializing(ImageSource image)
		{
			EventHandler<ImageInitializingEventArgs> handler = ImageInitializing;
			if (handler != null)
				handler(null, new ImageInitializingEventArgs(image));
		}

		private static void raiseProgress(ImageSource image, int index, int count)
		{
			EventHandler<ImageInitializationProgressEventArgs> handler = ImageInitializationProgress;
			if (handler != null)
				handler(null, new ImageInitializationProgressEventArgs(image, index, count));
		}

		#region Catalog (class)

		/// <summary>
		/// The catalogue entries and the images loaded so far.
		/// </summary>
		private static class Catalog
		{
			/// <summary>
			/// One library image: file name, display name, category and tags.
			/// </summary>
			public class Entry
			{
				public string FileName;
				public string Name;
				public string Category;
				public string[] Tags;

				public Entry(string fileName, string name, string category, params string[] tags)
				{
					FileName = fileName;
					Name = name;
					Category = category;
					Tags = tags;
				}
			}

			private static readonly Entry[] mEntries = new Entry[]
			{
				new Entry("Image", "Image", "General", "picture", "placeholder"),
				new Entry("WhiteSoftwareCD", "White Software CD", "Objects", "disc", "software"),
				new Entry("Settings", "Settings", "Actions", "options", "gear"),
				new Entry("ColumnChart", "Column Chart", "Charts", "graph", "column"),
				new Entry("BarChart", "Bar Chart", "Charts", "graph", "bar"),
				new Entry("LineChart", "Line Chart", "Charts", "graph", "line"),
				new Entry("PieChart", "Pie Chart", "Charts", "graph", "pie"),
				new Entry("Box", "Box", "Objects", "package"),
				new Entry("OpenBox", "Open Box", "Objects", "package", "open"),
				new Entry("Folder", "Folder", "Files", "directory"),
				new Entry("XmlFile", "XML File", "Files", "xml", "document"),
				new Entry("JsFile", "JS File", "Files", "script", "document"),
				new Entry("Error", "Error", "Status", "problem"),
				new Entry("GreenInfo", "Green Info", "Status", "information"),
				new Entry("BlackInfo", "Black Info", "Status", "information"),
				new Entry("Computer", "Computer", "Objects", "pc"),
				new Entry("Info", "Info", "Status", "information"),
				new Entry("Document", "Document", "Files", "page"),
				new Entry("Floppy", "Floppy", "Objects", "disk", "save"),
			};

			private static List<ImageSource> mImages = new List<ImageSource>();
			private static Dictionary<ImageSource, Entry> mEntryTable = new Dictionary<ImageSource, Entry>();
			public static readonly ReadOnlyCollection<ImageSource> ReadOnlyImages = new ReadOnlyCollection<ImageSource>(mImages);

			/// <summary>
			/// Loads the next image and returns true, or returns false when all are loaded.
			/// </summary>
			public static bool LoadNext(Action<ImageSource> initializing, Action<ImageSource, int, int> progress)
			{
				int index = mImages.Count;
				if (index >= mEntries.Length)
					return false;
				Entry entry = mEntries[index];
				ImageSource image;
				Uri uri = new Uri("pack://application:,,,/Ralbevio.LannoRex.Sketch;component/ImageLibrary/" + entry.FileName + ".xaml", UriKind.Absolute);
				using (Stream stream = Application.GetResourceStream(uri).Stream)
				{
					image = (ImageSource)XamlReader.Load(stream);
				}
				mEntryTable.Add(image, entry);
				initializing(image);
				mImages.Add(image);
				progress(image, index, mEntries.Length);
				return true;
			}

			public static Entry Find(ImageSource image)
			{
				Entry entry;
				if (image != null && mEntryTable.TryGetValue(image, out entry))
					return entry;
				return null;
			}

			public static ImageSource FindByFileName(string fileName)
			{
				foreach (ImageSource image in mImages)
					if (string.Equals(mEntryTable[image].FileName, fileName, StringComparison.OrdinalIgnoreCase))
						return image;
				return null;
			}
		}

		#endregion
	}
}
