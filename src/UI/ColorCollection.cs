/*
 * The categorized items of a colour gallery: the theme colours, the standard colours and the
 * recently used colours of the gallery's command, in that order. Empty categories are left out.
 * The list is rebuilt (and a Reset raised) whenever one of its sources changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// The colour categories shown by a <see cref="ColorGallery"/>.
	/// </summary>
	internal class ColorCollection : IEnumerable, INotifyCollectionChanged
	{
		private GalleryColorInfo[] mThemeColors;
		private GalleryColorInfo[] mStandardColors;
		private BrushCollectionCommand mCommand;
		private List<ColorCategory> mCategories = new List<ColorCategory>();

		/// <summary>Raised (as a Reset) when the categories change.</summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>The theme colours.</summary>
		public GalleryColorInfo[] ThemeColors
		{
			get { return mThemeColors; }
			set
			{
				mThemeColors = value;
				rebuild();
			}
		}

		/// <summary>The standard colours.</summary>
		public GalleryColorInfo[] StandardColors
		{
			get { return mStandardColors; }
			set
			{
				mStandardColors = value;
				rebuild();
			}
		}

		/// <summary>The command whose recent brushes form the recent colours.</summary>
		public BrushCollectionCommand Command
		{
			get { return mCommand; }
			set
			{
				if (mCommand != null)
					((INotifyCollectionChanged)mCommand.RecentBrushes).CollectionChanged -= recentBrushes_CollectionChanged;
				mCommand = value;
				if (mCommand != null)
					((INotifyCollectionChanged)mCommand.RecentBrushes).CollectionChanged += recentBrushes_CollectionChanged;
				rebuild();
			}
		}

		public IEnumerator GetEnumerator()
		{
			return mCategories.GetEnumerator();
		}

		private void recentBrushes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			rebuild();
		}

		private void rebuild()
		{
			mCategories.Clear();
			add(Properties.Resources.ColorCategory_Theme, mThemeColors);
			add(Properties.Resources.ColorCategory_Standard, mStandardColors);
			if (mCommand != null)
			{
				List<GalleryColorInfo> recent = new List<GalleryColorInfo>();
				foreach (SolidColorBrush brush in mCommand.RecentBrushes)
					recent.Add(new GalleryColorInfo(brush.Color, brush.Color.ToString()));
				add(Properties.Resources.ColorCategory_Recent, recent);
			}
			NotifyCollectionChangedEventHandler handler = CollectionChanged;
			if (handler != null)
				handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private void add(string name, IList<GalleryColorInfo> colors)
		{
			if (colors != null && colors.Count > 0)
				mCategories.Add(new ColorCategory(name, colors));
		}

		/// <summary>
		/// One named group of colours.
		/// </summary>
		internal class ColorCategory
		{
			private string mName;
			private IList<GalleryColorInfo> mColors;

			public ColorCategory(string name, IList<GalleryColorInfo> colors)
			{
				mName = name;
				mColors = colors;
			}

			/// <summary>The category's title.</summary>
			public string Name { get { return mName; } }

			/// <summary>The colours of the category.</summary>
			public IList<GalleryColorInfo> Colors { get { return mColors; } }
		}
	}
}
