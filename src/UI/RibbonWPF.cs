using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Media;
using Ralbevio.LannoRex.Sketch;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;
using Northwoods.GoXam;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
namespace Ralbevio.LannoRex.Sketch.UI
{
    #region Ribbon Controls
    public class BrushCommand : RibbonCommand
    {
        /// <summary>
        /// An instance of a <see cref="T:System.Windows.Media.SolidColorBrush" />.
        /// </summary>
        SolidColorBrush mCurrentBrush;

        /// <summary>
        /// An instance of a <see cref="T:System.Windows.Media.SolidColorBrush" />.
        /// </summary>
        SolidColorBrush mDefaultBrush;
        /// <summary>
        /// A string containing the location of the source image.
        /// </summary>
        string mImageLocation;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BrushCommand" /> class.
		/// </summary>
		public BrushCommand(string name, Type ownerType, string label, string imageSourceLarge, string imageSourceSmall, string screenTipDescription, SolidColorBrush defaultBrush) : this(name, ownerType, label, imageSourceLarge, imageSourceSmall, screenTipDescription, defaultBrush, null)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BrushCommand" /> class.
		/// </summary>
		public BrushCommand(string name, Type ownerType, string label, string imageSourceLarge, string imageSourceSmall, string screenTipDescription, SolidColorBrush defaultBrush, InputGestureCollection inputGestures) : base(name, ownerType, label, imageSourceLarge, imageSourceSmall, screenTipDescription, inputGestures)
		{
            mImageLocation = imageSourceSmall;
			if (defaultBrush == null)
				throw new ArgumentNullException("defaultBrush");
			mDefaultBrush = defaultBrush;
		}

		/// <summary>
		/// Gets or sets the current brush.
		/// </summary>
		/// <value>An instance of a <see cref="T:System.Windows.Media.SolidColorBrush" />.</value>
		/// <remarks>The default value of <see cref="CurrentBrush" />.</remarks>
		public SolidColorBrush CurrentBrush
		{
			get
			{
				if (mCurrentBrush == null)
				{
					mCurrentBrush = mDefaultBrush;
				}
				return mCurrentBrush;
			}
			set
			{
				if (value != mCurrentBrush)
				{
					if (value == null)
					{
						value = mDefaultBrush;
					}
					mCurrentBrush = value;
					DrawingImage img = new DrawingImage();
					DrawingGroup parent = new DrawingGroup();
					img.Drawing = parent;

					ImageDrawing orig = new ImageDrawing(new BitmapImage(new Uri(mImageLocation)), new Rect(0, 0, 16, 16));
					parent.Children.Add(orig);

					GeometryDrawing dr = new GeometryDrawing();
                    if (value.Color == SystemColors.WindowColor)
                    {
                        dr.Brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 231, 235));
                        dr.Pen = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(172, 168, 153)), 1);
                    }
                    else
					    dr.Brush = value;
					parent.Children.Add(dr);

					RectangleGeometry rg = new RectangleGeometry(new Rect(0, 12, 16, 4));
					dr.Geometry = rg;

					base.ImageSourceSmall = img;
					base.NotifyPropertyChanged("CurrentBrush");
				}
			}
		}
    }

    public partial class BrushCollectionCommand : BrushCommand
    {
        /// <summary>
        /// An <see cref="T:ReadOnlyObservableCollection" /> of <see cref="T:System.Windows.Media.SolidColorBrush" /> objects.
        /// </summary>
        ReadOnlyObservableCollection<SolidColorBrush> mReadOnlyRecentBrushes;
        ObservableCollection<SolidColorBrush> mRecentBrushes;
        int mMaxItems;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BrushCollectionCommand" /> class.
		/// </summary>
        public BrushCollectionCommand(string name, Type ownerType, string label, string imageSourceLarge, string imageSourceSmall, string screenTipDescription, SolidColorBrush defaultBrush) : this(name, ownerType, label, imageSourceLarge, imageSourceSmall, screenTipDescription, defaultBrush, null)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BrushCollectionCommand" /> class.
		/// </summary>
		public BrushCollectionCommand(string name, Type ownerType, string label, string imageSourceLarge, string imageSourceSmall, string screenTipDescription, SolidColorBrush defaultBrush, InputGestureCollection inputGestures) : base(name, ownerType, label, imageSourceLarge, imageSourceSmall, screenTipDescription, defaultBrush, inputGestures)
		{
			mRecentBrushes = new ObservableCollection<SolidColorBrush>();
			mReadOnlyRecentBrushes = new ReadOnlyObservableCollection<SolidColorBrush>(mRecentBrushes);
			mMaxItems = 10;
		}

		/// <summary>
		/// Gets the most recently exclusive pressed <see cref="T:System.Windows.Media.Brush" />es.
		/// </summary>
		/// <value>An <see cref="T:ReadOnlyObservableCollection" /> of <see cref="T:System.Windows.Media.SolidColorBrush" /> objects.</value>
		public ReadOnlyObservableCollection<SolidColorBrush> RecentBrushes
		{
			get
			{
				return mReadOnlyRecentBrushes;
			}
		}

		/// <summary>
		/// Gets or sets the maximum items allowed in the <see cref="BrushCollectionCommand.RecentBrushes" />.
		/// </summary>
		/// <value>An <see cref="T:System.Int32" /> indicating the maximum items allowed in the recently exclusive pressed brush collection.</value>
		public int MaxItems
		{
			get
			{
				return mMaxItems;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value", value, Ralbevio.LannoRex.Sketch.Properties.Resources.ArgumentOutOfRangeException_MustBeNonNegative);
				}
				if (mMaxItems != value)
				{
					mMaxItems = value;
					this.limit();
				}
			}
		}

		/// <summary>
		/// Adds the <see cref="T:System.Windows.Media.SolidColorBrush" /> to <see cref="BrushCollectionCommand.RecentBrushes" />.
		/// </summary>
		/// <param name="brush">The <see cref="T:System.Windows.Media.SolidColorBrush" /> to add.</param>
		public void AddRecentBrush(SolidColorBrush brush)
		{
			int num = mRecentBrushes.IndexOf(brush);
			if (num == 0)
			{
				return;
			}
			if (num > 0)
			{
				mRecentBrushes.Move(num, 0);
				return;
			}
			mRecentBrushes.Insert(0, brush);
			this.limit();
		}

		/// <summary>
		/// Removes fifo brush colors.
		/// </summary>
		private void limit()
		{
			if (mMaxItems > 0)
			{
				while (mRecentBrushes.Count > mMaxItems)
				{
					mRecentBrushes.RemoveAt(mRecentBrushes.Count - 1);
				}
			}
		}
    }
    #endregion
    #region UI
    /// <summary>
    /// Displays select, pressed, and unpressed button images as defined by the Resources and
    /// DefiningGeometry properties.
    /// </summary>
    /// <remarks>
    /// The button defines the following Brush resources:
    /// <list type="table">
    /// <listheader><term>Resource</term><description>Description</description></listheader>
    /// <item><term>DisabledPressedBackgroundBrush</term><description>disabled pressed background color</description></item>
    /// <item><term>DisabledPressedHighlightBrush</term><description>disabled pressed outline color</description></item>
    /// <item><term>DisabledUnpressedBackgroundBrush</term><description>disabled unpressed background color</description></item>
    /// <item><term>DisabledUnpressedHighlightBrush</term><description>disabled unpressed outline color</description></item>
    /// <item><term>PressedBackgroundBrush</term><description>pressed background color</description></item>
    /// <item><term>PressedHighlightBrush</term><description>pressed outline color</description></item>
    /// <item><term>UnpressedBackgroundBrush</term><description>unpressed background color</description></item>
    /// <item><term>UnpressedHighlightBrush</term><description>unpressed outline color</description></item>
    /// </list>
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2216:DisposableTypesShouldDeclareFinalizer"), System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class ButtonImage : System.Windows.Shapes.Shape, System.Windows.Markup.IComponentConnector
    {
        public static DependencyProperty ShowEnabledProperty = DependencyProperty.Register("ShowEnabled", typeof(Boolean), typeof(ButtonImage), new FrameworkPropertyMetadata(true, OnShowEnabledChanged));
        public static DependencyProperty ShowPressedProperty = DependencyProperty.Register("ShowPressed", typeof(Boolean), typeof(ButtonImage), new FrameworkPropertyMetadata(false, OnShowPressedChanged));
        Rect mRect;
        bool _contentLoaded;
        public ButtonImage()
        {
            InitializeComponent();
            updateBrushes();
        }
        public bool ShowPressed
        {
            get
            {
                return (bool)GetValue(ShowPressedProperty);
            }
            set
            {
                SetValue(ShowPressedProperty, value);
            }
        }
        public bool ShowEnabled
        {
            get
            {
                return (bool)GetValue(ShowEnabledProperty);
            }
            set
            {
                SetValue(ShowEnabledProperty, value);
            }
        }
        protected override Geometry DefiningGeometry
        {
            get
            {
                return new RectangleGeometry(mRect);
            }
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            mRect = new Rect(0, 0, finalSize.Width, finalSize.Height);
            return base.ArrangeOverride(finalSize);
        }
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Fill, null, mRect);
        }
        static void OnShowEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonImage)d).updateBrushes();
        }
        static void OnShowPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonImage)d).updateBrushes();
        }
        void updateBrushes()
        {
            string scheme;
            if (ShowEnabled)
                scheme = ShowPressed ? "Pressed" : "Unpressed";
            else
                scheme = ShowPressed ? "DisabledPressed" : "DisabledUnpressed";
            Resources["BackgroundBrush"] = Resources[scheme + "BackgroundBrush"];
            Resources["HighlightBrush"] = Resources[scheme + "HighlightBrush"];
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2206:DeclareEventHandlerArgumentsCorrectly")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Ralbevio.LannoRex.Sketch;component/ui/buttonimage.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
    }
    /// <summary>
    /// Represents an exclusive color picker gallery control that can be used as a custom color picker.
    /// </summary>
    internal partial class ColorGallery : ColorPickerGallery
    {
        ColorCollection mCollection;
        #region Static .ctor
        /// <summary>
        /// Identifies the <see cref="P:ListCommand"/> dependency property.
        /// </summary>
        public static DependencyProperty ListCommandProperty = DependencyProperty.Register("ListCommand", typeof(BrushCollectionCommand), typeof(ColorGallery), new FrameworkPropertyMetadata((null), new PropertyChangedCallback(OnListCommandChanged)));
        /// <summary>
        /// Performs static initializations for the <see cref="T:ColorGallery"/> class.
        /// </summary>
        static ColorGallery()
        {
            PopupGallery.InitialColumnCountProperty.OverrideMetadata(typeof(ColorGallery), new FrameworkPropertyMetadata(10));
            HorizontalAlignmentProperty.OverrideMetadata(typeof(ColorGallery), new FrameworkPropertyMetadata(HorizontalAlignment.Center));
            ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.GalleryBase.IsPreviewEnabledProperty.OverrideMetadata(typeof(ColorGallery), new FrameworkPropertyMetadata(false));
            PopupGallery.CategorizedItemsSourceProperty.OverrideMetadata(typeof(ColorGallery), new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceCategorizedItemsSource)));
        }
        private static void OnListCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ColorGallery)d;
            control.mCollection.Command = e.NewValue as BrushCollectionCommand;
        }
        private static object CoerceCategorizedItemsSource(DependencyObject d, object value)
        {
            return ((ColorGallery)d).mCollection;
        }
        #endregion
        #region .ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ColorGallery"/> class.
        /// </summary>
        public ColorGallery()
        {
            this.CommandParameter = new BrushValueCommandParameter();
            mCollection = new ColorCollection();
            mCollection.ThemeColors = new GalleryColorInfo[]
			{
				new GalleryColorInfo(Color.FromArgb(255, 255, 255, 255), "White"), // White
				new GalleryColorInfo(Color.FromArgb(255, 0, 0, 0), "Black"), // Black
				new GalleryColorInfo(Color.FromArgb(255, 238, 236, 225), "Tan"), // Tan
				new GalleryColorInfo(Color.FromArgb(255, 31, 73, 125), "Dark Blue"), // Dark Blue
				new GalleryColorInfo(Color.FromArgb(255, 79, 129, 189), "Blue"), // Blue
				new GalleryColorInfo(Color.FromArgb(255, 192, 80, 77), "Red"), // Red
				new GalleryColorInfo(Color.FromArgb(255, 155, 187, 89), "Olive Green"), // Olive Green
				new GalleryColorInfo(Color.FromArgb(255, 128, 100, 162), "Purple"), // Purple
				new GalleryColorInfo(Color.FromArgb(255, 75, 172, 198), "Aqua"), // Aqua
				new GalleryColorInfo(Color.FromArgb(255, 247, 150, 70), "Orange")  // Orange
			};
            mCollection.StandardColors = new GalleryColorInfo[]
			{
				new GalleryColorInfo(Color.FromArgb(255, 192, 0, 0), "Dark Red"), // Dark Red
				new GalleryColorInfo(Color.FromArgb(255, 255, 0, 0), "Red"), // Red
				new GalleryColorInfo(Color.FromArgb(255, 255, 192, 0), "Orange"), // Orange
				new GalleryColorInfo(Color.FromArgb(255, 255, 255, 0), "Yellow"), // Yellow
				new GalleryColorInfo(Color.FromArgb(255, 146, 208, 80), "Light Green"), // Light Green
				new GalleryColorInfo(Color.FromArgb(255, 0, 176, 80), "Green"), // Green
				new GalleryColorInfo(Color.FromArgb(255, 0, 176, 240), "Light Blue"), // Light Blue
				new GalleryColorInfo(Color.FromArgb(255, 0, 112, 192), "Blue"), // Blue
				new GalleryColorInfo(Color.FromArgb(255, 0, 32, 96), "Dark Blue"), // Dark Blue
				new GalleryColorInfo(Color.FromArgb(255, 112, 48, 160), "Purple") // Purple
			};
            this.CoerceValue(CategorizedItemsSourceProperty);
        }
        #endregion
        /// <summary>
        /// Gets or sets an extended <see cref="T:BrushCollectionCommand"/> that will capture the brush set and recently items.
        /// </summary>
        public BrushCollectionCommand ListCommand
        {
            get
            {
                return (BrushCollectionCommand)GetValue(ListCommandProperty);
            }
            set
            {
                SetValue(ListCommandProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the theme colors of the color picker.
        /// </summary>
        /// <value>An array of <see cref="T:GalleryColorInfo"/> objects.</value>
        public GalleryColorInfo[] ThemeColors
        {
            get
            {
                return mCollection.ThemeColors;
            }
            set
            {
                mCollection.ThemeColors = value;
            }
        }
        /// <summary>
        /// Gets or sets the non theme colors of the color picker.
        /// </summary>
        /// <value>An array of <see cref="T:GalleryColorInfo"/> objects.</value>
        public GalleryColorInfo[] NonThemeColors
        {
            get
            {
                return mCollection.StandardColors;
            }
            set
            {
                mCollection.StandardColors = value;
            }
        }
    }
    #endregion

}
