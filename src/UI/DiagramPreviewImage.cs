/*
 * Shows a thumbnail of one diagram and switches between a live GoXam overview and a static
 * snapshot, depending on whether Diagram and ActiveDiagram are the same object. Changes to that
 * pair, to the control's own size, to the context or background, or to the size of the active
 * control or presenter all lead to invalidateImage. That method queues at most one recreateImage
 * call at Background dispatcher priority. recreateImage then picks which of three stacked children
 * is visible: the overview, the rendered snapshot, or a spinner shown while the main window
 * reports a transition. The nested overview subclass turns clicks and drags into clamped moves of
 * the observed diagram's viewport.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using Northwoods.GoXam;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI {
  /// <summary>
  /// Border whose only child is a Grid. The Grid stacks the snapshot image, the live overview and
  /// the spinner, and recreateImage shows one or two of them at a time.
  /// </summary>
  internal class DiagramPreviewImage : Border {
    /// <summary>
    /// Spinner image. It stays visible over the snapshot while the main window is transitioning.
    /// </summary>
    private Image mUnreadyImage;
    /// <summary>
    /// Holds the snapshot returned by createImage for a diagram that is not the active one.
    /// </summary>
    private Image mImage;
    /// <summary>
    /// Live overview of the active diagram control. Its Observed binding is set when it loads.
    /// </summary>
    private Overview mOverview;

    public DiagramPreviewImage () {
      // ActualWidth and ActualHeight are read-only and raise no callback here. Binding them into
      // private dependency properties gives a change callback, so every resize queues a new image.
      SetBinding ( BoundActualWidthProperty , new Binding ( "ActualWidth" ) { Source = this } );
      SetBinding ( BoundActualHeightProperty , new Binding ( "ActualHeight" ) { Source = this } );

      var r = new Grid ();

      // The 32x32 size and the rotation centre of 16,16 make the spinner turn about its middle.
      mUnreadyImage = new Image () {
        Stretch = Stretch.Uniform ,
        Width = 32 ,
        Height = 32 ,
        RenderTransform = new RotateTransform ( 0 , 16 , 16 ) ,
        Source = getUnreadyDrawing () ,
        HorizontalAlignment = HorizontalAlignment.Center ,
        VerticalAlignment = VerticalAlignment.Center ,
        Visibility = Visibility.Visible
      };
      // One full turn per second, repeating forever without reversing.
      var mUnreadyAnimation = new DoubleAnimation ( 0 , 360 , new Duration ( new TimeSpan ( 0 , 0 , 1 ) ) ) {
        AutoReverse = false ,
        RepeatBehavior = RepeatBehavior.Forever
      };
      Storyboard.SetTarget ( mUnreadyAnimation , mUnreadyImage );
      // The path reaches the Angle of the RotateTransform set above, so it only works while
      // RenderTransform stays a RotateTransform.
      Storyboard.SetTargetProperty ( mUnreadyAnimation , new PropertyPath ( "(Image.RenderTransform).(RotateTransform.Angle)" ) );
      // The storyboard starts through a Loaded trigger, so the spin begins once the spinner enters
      // the visual tree.
      mUnreadyImage.Triggers.Add ( new EventTrigger ( LoadedEvent ) {
        Actions = {
          new BeginStoryboard () {
            Storyboard = new System.Windows.Media.Animation.Storyboard () {
              Children = { mUnreadyAnimation }
            }
          }
        }
      } );

      mImage = new Image () {
        Stretch = Stretch.Fill ,
        Visibility = Visibility.Hidden
      };
      // Pinning the minimum and maximum sizes to this control's actual size, together with
      // Stretch.Fill, makes the snapshot cover the thumbnail exactly. createImage requests the
      // snapshot at the rounded-up pixel size, so the fill stretch is under one pixel.
      mImage.SetBinding ( MinWidthProperty , new Binding ( "ActualWidth" ) { Source = this } );
      mImage.SetBinding ( MinHeightProperty , new Binding ( "ActualHeight" ) { Source = this } );
      mImage.SetBinding ( MaxWidthProperty , new Binding ( "ActualWidth" ) { Source = this } );
      mImage.SetBinding ( MaxHeightProperty , new Binding ( "ActualHeight" ) { Source = this } );
      r.Children.Add ( mImage );

      mOverview = new CustomOverview ();
      mOverview.Loaded += mOverview_Loaded;
      mOverview.HorizontalAlignment = HorizontalAlignment.Stretch;
      mOverview.VerticalAlignment = VerticalAlignment.Stretch;

      var mOverviewTemplate = new DataTemplate ();
      var mOverviewRectangle = new FrameworkElementFactory ( typeof ( Rectangle ) );
      // Places the viewport box rectangle in the overview's Tool layer.
      mOverviewRectangle.SetValue ( Northwoods.GoXam.Part.LayerNameProperty , "Tool" );
      // Binding the stroke to 2 divided by the panel scale keeps the border about two screen
      // pixels wide at any zoom. For example, a scale of 0.25 gives a thickness of 8 diagram
      // units, which draws as 2 pixels.
      mOverviewRectangle.SetBinding ( Rectangle.StrokeThicknessProperty , new Binding ( "Panel.Scale" ) {
        Source = mOverview ,
        Converter = new OveriewBoxThicknessConverter () ,
        ConverterParameter = 2.0
      } );
      var mBoxBrush = new LinearGradientBrush () {
        StartPoint = new Point ( 0 , 0 ) ,
        EndPoint = new Point ( 1 , 1 ) ,
        GradientStops = {
          new GradientStop ( Color.FromArgb ( 255 , 58 , 124 , 255 ) , 0.0 ) ,
          new GradientStop ( Color.FromArgb ( 255 , 4 , 69 , 222 ) , 1.0 )
        }
      };
      // Frozen so that every rectangle the template produces can share this one brush.
      mBoxBrush.Freeze ();
      mOverviewRectangle.SetValue ( Rectangle.StrokeProperty , mBoxBrush );
      mOverviewTemplate.VisualTree = mOverviewRectangle;
      mOverview.BoxTemplate = mOverviewTemplate;

      // Children added later draw on top, so the spinner covers both the overview and the
      // snapshot.
      r.Children.Add ( mOverview );
      r.Children.Add ( mUnreadyImage );
      Child = r;
    }

    /// <summary>
    /// Lazily built, shared by all instances, and frozen once built.
    /// </summary>
    private static DrawingImage mUnreadyDrawing = null;

    /// <summary>
    /// Builds the spinner art in a unit square the first time it is called and returns the cached
    /// instance on later calls.
    /// </summary>
    private static DrawingImage getUnreadyDrawing () {
      if ( mUnreadyDrawing == null ) {
        // The clip keeps only the ring between radius 0.5 and radius 0.35 around the centre of the
        // unit square.
        var drawingImage = new DrawingImage {
          Drawing = new DrawingGroup {
            ClipGeometry = new CombinedGeometry {
              GeometryCombineMode = GeometryCombineMode.Exclude ,
              Geometry1 = new EllipseGeometry ( new Point ( 0.5 , 0.5 ) , 0.5 , 0.5 ) ,
              Geometry2 = new EllipseGeometry ( new Point ( 0.5 , 0.5 ) , 0.35 , 0.35 )
            } ,
            Children = {
              new GeometryDrawing {
                // This invisible full circle fixes the drawing bounds to the whole unit square.
                // Without it, the bounds would shrink to the gradient rectangle and
                // Stretch.Uniform would scale the wrong area.
                Brush = Brushes.Transparent ,
                Geometry = new EllipseGeometry ( new Point ( 0.5 , 0.5 ) , 0.5 , 0.5 )
              } ,
              new GeometryDrawing {
                Geometry = new RectangleGeometry ( new Rect ( 0.25 , 0 , 0.5 , 0.5 ) ) ,
                Brush = new LinearGradientBrush {
                  StartPoint = new Point ( 0 , 0 ) ,
                  EndPoint = new Point ( 1 , 0 ) ,
                  GradientStops = {
                    new GradientStop ( Colors.Transparent , 0.0 ) ,
                    new GradientStop ( Colors.Green , 0.5 ) ,
                    new GradientStop ( Colors.Transparent , 1.0 )
                  }
                }
              }
            }
          }
        };
        // Freezing lets the one cached image be shared by every preview.
        drawingImage.Freeze ();
        mUnreadyDrawing = drawingImage;
      }
      return mUnreadyDrawing;
    }

    /// <summary>
    /// The binding is attached on each Loaded event, and each call replaces the previous one.
    /// </summary>
    private void mOverview_Loaded ( object sender , RoutedEventArgs e ) {
      // The converter yields ActiveDiagramControl only while ActiveDiagram and Diagram are the
      // same object, and null otherwise. With a null Observed, the overview shows nothing and
      // handleMouseMove ignores input.
      mOverview.SetBinding ( Overview.ObservedProperty , new MultiBinding () {
        Converter = new ActiveDiagramMatchingConverter () ,
        Bindings = {
          new Binding ( "ActiveDiagram" ) { Source = this } ,
          new Binding ( "Diagram" ) { Source = this } ,
          new Binding ( "ActiveDiagramControl" ) { Source = this }
        }
      } );
    }

    /// <summary>
    /// The diagram this thumbnail stands for.
    /// </summary>
    public DiagramInfo Diagram {
      get { return (DiagramInfo)GetValue ( DiagramProperty ); }
      set { SetValue ( DiagramProperty , value ); }
    }

    /// <summary>
    /// It is compared by reference with Diagram, and a match switches the preview to the live
    /// overview.
    /// </summary>
    public DiagramInfo ActiveDiagram {
      get { return (DiagramInfo)GetValue ( ActiveDiagramProperty ); }
      set { SetValue ( ActiveDiagramProperty , value ); }
    }

    public ApplicationContext Context {
      get { return (ApplicationContext)GetValue ( ContextProperty ); }
      set { SetValue ( ContextProperty , value ); }
    }

    /// <summary>
    /// A new value rebinds the private width and height mirrors to this control's actual size.
    /// </summary>
    public DiagramControl ActiveDiagramControl {
      get { return (DiagramControl)GetValue ( ActiveDiagramControlProperty ); }
      set { SetValue ( ActiveDiagramControlProperty , value ); }
    }

    /// <summary>
    /// Mirrors the active control's ActualWidth. It stays NaN while no control is bound.
    /// </summary>
    private double ActiveDiagramControlWidth {
      get { return (double)GetValue ( ActiveDiagramControlWidthProperty ); }
      set { SetValue ( ActiveDiagramControlWidthProperty , value ); }
    }

    private double ActiveDiagramControlHeight {
      get { return (double)GetValue ( ActiveDiagramControlHeightProperty ); }
      set { SetValue ( ActiveDiagramControlHeightProperty , value ); }
    }

    /// <summary>
    /// When set, createImage renders this presenter in preference to ActiveDiagramControl.
    /// </summary>
    public ContentPresenter ActiveDiagramContentPresenter {
      get { return (ContentPresenter)GetValue ( ActiveDiagramContentPresenterProperty ); }
      set { SetValue ( ActiveDiagramContentPresenterProperty , value ); }
    }

    private double ActiveDiagramContentPresenterWidth {
      get { return (double)GetValue ( ActiveDiagramContentPresenterWidthProperty ); }
      set { SetValue ( ActiveDiagramContentPresenterWidthProperty , value ); }
    }

    private double ActiveDiagramContentPresenterHeight {
      get { return (double)GetValue ( ActiveDiagramContentPresenterHeightProperty ); }
      set { SetValue ( ActiveDiagramContentPresenterHeightProperty , value ); }
    }

    /// <summary>
    /// A change only requests a redraw, and only while this preview shows the active diagram.
    /// </summary>
    public Brush ImageBackground {
      get { return (Brush)GetValue ( ImageBackgroundProperty ); }
      set { SetValue ( ImageBackgroundProperty , value ); }
    }

    /// <summary>
    /// Private mirrors of this control's own size, fed by the constructor bindings. Any change
    /// requests a new image.
    /// </summary>
    private static DependencyProperty BoundActualWidthProperty =
      DependencyProperty.Register (
        "BoundActualWidth" ,
        typeof ( double ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( 0.0 , OnBoundActualWidthChanged ) );

    private static DependencyProperty BoundActualHeightProperty =
      DependencyProperty.Register (
        "BoundActualHeight" ,
        typeof ( double ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( 0.0 , OnBoundActualHeightChanged ) );

    private static void OnBoundActualWidthChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      ( (DiagramPreviewImage)d ).handleSizeChanged ();
    }

    private static void OnBoundActualHeightChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      ( (DiagramPreviewImage)d ).handleSizeChanged ();
    }

    public static DependencyProperty DiagramProperty =
      DependencyProperty.Register (
        "Diagram" ,
        typeof ( DiagramInfo ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( null , OnDiagramChanged ) );

    public static DependencyProperty ActiveDiagramProperty =
      DependencyProperty.Register (
        "ActiveDiagram" ,
        typeof ( DiagramInfo ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( null , OnActiveDiagramChanged ) );

    public static DependencyProperty ContextProperty =
      DependencyProperty.Register (
        "Context" ,
        typeof ( ApplicationContext ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( null , OnContextChanged ) );

    public static DependencyProperty ActiveDiagramControlProperty =
      DependencyProperty.Register (
        "ActiveDiagramControl" ,
        typeof ( DiagramControl ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( null , OnActiveDiagramControlChanged ) );

    /// <summary>
    /// A NaN default marks the size as unknown until OnActiveDiagramControlChanged binds it.
    /// </summary>
    private static DependencyProperty ActiveDiagramControlWidthProperty =
      DependencyProperty.Register (
        "ActiveDiagramControlWidth" ,
        typeof ( double ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( double.NaN , OnActiveDiagramControlWidthChanged ) );

    private static DependencyProperty ActiveDiagramControlHeightProperty =
      DependencyProperty.Register (
        "ActiveDiagramControlHeight" ,
        typeof ( double ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( double.NaN , OnActiveDiagramControlHeightChanged ) );

    public static DependencyProperty ActiveDiagramContentPresenterProperty =
      DependencyProperty.Register (
        "ActiveDiagramContentPresenter" ,
        typeof ( ContentPresenter ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( null , OnActiveDiagramContentPresenterChanged ) );

    private static DependencyProperty ActiveDiagramContentPresenterWidthProperty =
      DependencyProperty.Register (
        "ActiveDiagramContentPresenterWidth" ,
        typeof ( double ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( double.NaN , OnActiveDiagramContentPresenterWidthChanged ) );

    private static DependencyProperty ActiveDiagramContentPresenterHeightProperty =
      DependencyProperty.Register (
        "ActiveDiagramContentPresenterHeight" ,
        typeof ( double ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( double.NaN , OnActiveDiagramContentPresenterHeightChanged ) );

    public static DependencyProperty ImageBackgroundProperty =
      DependencyProperty.Register (
        "ImageBackground" ,
        typeof ( Brush ) ,
        typeof ( DiagramPreviewImage ) ,
        new FrameworkPropertyMetadata ( null , OnImageBackgroundChanged ) );

    /// <summary>
    /// Passing the current active diagram as both its old and new value means only the Diagram side
    /// of the comparison changes.
    /// </summary>
    private static void OnDiagramChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      var activeDiagram = (DiagramInfo)mPreviewImage.GetValue ( ActiveDiagramProperty );
      mPreviewImage.handleDiagramChanged ( (DiagramInfo)e.OldValue , (DiagramInfo)e.NewValue , activeDiagram , activeDiagram );
    }

    /// <summary>
    /// This mirrors OnDiagramChanged: Diagram is passed as both its old and new value.
    /// </summary>
    private static void OnActiveDiagramChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      var diagram = (DiagramInfo)mPreviewImage.GetValue ( DiagramProperty );
      mPreviewImage.handleDiagramChanged ( diagram , diagram , (DiagramInfo)e.OldValue , (DiagramInfo)e.NewValue );
    }

    private static void OnContextChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      mPreviewImage.invalidateActiveDiagram ();
    }

    /// <summary>
    /// SetBinding replaces any binding to an earlier control. A null value clears both bindings,
    /// and the properties fall back to their NaN defaults.
    /// </summary>
    private static void OnActiveDiagramControlChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      if ( e.NewValue != null ) {
        mPreviewImage.SetBinding ( ActiveDiagramControlWidthProperty , new Binding ( "ActualWidth" ) { Source = e.NewValue } );
        mPreviewImage.SetBinding ( ActiveDiagramControlHeightProperty , new Binding ( "ActualHeight" ) { Source = e.NewValue } );
      } else {
        BindingOperations.ClearBinding ( mPreviewImage , ActiveDiagramControlWidthProperty );
        BindingOperations.ClearBinding ( mPreviewImage , ActiveDiagramControlHeightProperty );
      }
      mPreviewImage.invalidateActiveDiagram ();
    }

    private static void OnActiveDiagramControlWidthChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      mPreviewImage.invalidateActiveDiagram ();
    }

    private static void OnActiveDiagramControlHeightChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      mPreviewImage.invalidateActiveDiagram ();
    }

    /// <summary>
    /// Same pattern as the control handler, applied to the presenter that createImage prefers.
    /// </summary>
    private static void OnActiveDiagramContentPresenterChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      if ( e.NewValue != null ) {
        mPreviewImage.SetBinding ( ActiveDiagramContentPresenterWidthProperty , new Binding ( "ActualWidth" ) { Source = e.NewValue } );
        mPreviewImage.SetBinding ( ActiveDiagramContentPresenterHeightProperty , new Binding ( "ActualHeight" ) { Source = e.NewValue } );
      } else {
        BindingOperations.ClearBinding ( mPreviewImage , ActiveDiagramContentPresenterWidthProperty );
        BindingOperations.ClearBinding ( mPreviewImage , ActiveDiagramContentPresenterHeightProperty );
      }
      mPreviewImage.invalidateActiveDiagram ();
    }

    private static void OnActiveDiagramContentPresenterWidthChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      mPreviewImage.invalidateActiveDiagram ();
    }

    private static void OnActiveDiagramContentPresenterHeightChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      mPreviewImage.invalidateActiveDiagram ();
    }

    private static void OnImageBackgroundChanged ( DependencyObject d , DependencyPropertyChangedEventArgs e ) {
      var mPreviewImage = (DiagramPreviewImage)d;
      mPreviewImage.invalidateActiveDiagram ();
    }

    /// <summary>
    /// A redraw is queued when the active status flips or Diagram itself changes. For example,
    /// with Diagram A and ActiveDiagram moving from B to C, both wasActive and isActive are false
    /// and nothing happens. If ActiveDiagram moves from B to A, the status flips and a redraw is
    /// queued.
    /// </summary>
    private void handleDiagramChanged ( DiagramInfo oldDiagram , DiagramInfo newDiagram ,
                                        DiagramInfo oldActiveDiagram , DiagramInfo newActiveDiagram ) {
      var wasActive = oldDiagram == oldActiveDiagram;
      var isActive = newDiagram == newActiveDiagram;
      if ( wasActive != isActive || oldDiagram != newDiagram ) {
        invalidateImage ();
      }
    }

    /// <summary>
    /// The flag merges bursts of requests, such as a width and a height change, into one queued
    /// recreateImage. The flag is cleared only at the end of that call.
    /// </summary>
    private void invalidateImage () {
      if ( !mIsInvalidated ) {
        mIsInvalidated = true;
        Dispatcher.BeginInvoke ( (Action)recreateImage , DispatcherPriority.Background );
      }
    }

    /// <summary>
    /// Context, background and active-size changes matter only for the active diagram's live view,
    /// so they are ignored for other previews.
    /// </summary>
    private void invalidateActiveDiagram () {
      if ( ActiveDiagram == Diagram ) {
        invalidateImage ();
      }
    }

    private void handleSizeChanged () {
      invalidateImage ();
    }

    /// <summary>
    /// True from the moment a recreateImage call is queued until it finishes a pass.
    /// </summary>
    private bool mIsInvalidated = false;

    /// <summary>
    /// The active diagram gets the live overview on the window background, and no image is built.
    /// Other diagrams get a snapshot, or the spinner while a transition is running.
    /// </summary>
    private void recreateImage () {
      if ( Diagram == ActiveDiagram ) {
        mOverview.Background = SystemColors.WindowBrush;
        mUnreadyImage.Visibility = Visibility.Hidden;
        mImage.Visibility = Visibility.Hidden;
        mOverview.Visibility = Visibility.Visible;
      } else {
        // The main window must be a DiagramWindow, because any other window type makes this cast
        // throw.
        if ( ( (DiagramWindow)Application.Current.MainWindow ).IsTransitioning ) {
          mUnreadyImage.Visibility = Visibility.Visible;
          mImage.Visibility = Visibility.Visible;
          mOverview.Visibility = Visibility.Hidden;
          // The call queues itself again and returns with the flag still set. Further
          // invalidations during the transition are therefore absorbed into this retry loop.
          Dispatcher.BeginInvoke ( (Action)recreateImage , DispatcherPriority.Background );
          return;
        } else {
          mImage.Visibility = Visibility.Visible;
          mOverview.Visibility = Visibility.Hidden;
          // The snapshot is built synchronously here. The spinner is hidden only after it returns.
          var img = createImage ();
          mUnreadyImage.Visibility = Visibility.Hidden;
          // A null result, for example at zero size or with no Context, keeps the previous
          // snapshot on screen.
          if ( img != null ) {
            mImage.Source = img;
          }
        }
      }
      mIsInvalidated = false;
    }

    private ImageSource createImage () {
      // Sizes are rounded up to whole pixels: an ActualWidth of 120.3 becomes 121.
      double width = (int)Math.Ceiling ( ActualWidth );
      double height = (int)Math.Ceiling ( ActualHeight );
      // A zero size means the control has not been laid out yet, so no image is produced.
      if ( width == 0 || height == 0 ) {
        return null;
      }

      if ( Diagram == ActiveDiagram ) {
        Visual source;
        double sourceWidth, sourceHeight;
        // The content presenter wins over the diagram control. With neither one set, no image is
        // produced.
        if ( ActiveDiagramContentPresenter != null ) {
          sourceWidth = ActiveDiagramContentPresenterWidth;
          sourceHeight = ActiveDiagramContentPresenterHeight;
          source = ActiveDiagramContentPresenter;
        } else {
          if ( ActiveDiagramControl == null ) {
            return null;
          }
          sourceWidth = ActiveDiagramControlWidth;
          sourceHeight = ActiveDiagramControlHeight;
          source = ActiveDiagramControl;
        }

        var background = Background ?? Brushes.Transparent;
        // The smaller ratio fits the whole source inside the thumbnail. For example, a 200x100
        // thumbnail showing an 800x600 source has ratios 0.25 and 0.1667, so the scale is 0.1667
        // and the content is 133.3x100.
        var widthScale = width / sourceWidth;
        var heightScale = height / sourceHeight;
        var scale = widthScale <= heightScale ? widthScale : heightScale;

        var image = new DrawingImage ();
        var group = new DrawingGroup ();

        // The first layer fills the entire thumbnail with the Border's Background, or with
        // transparent when none is set.
        var drawing = new GeometryDrawing ();
        var rect = new RectangleGeometry ( new Rect ( 0 , 0 , width , height ) );
        rect.Freeze ();
        drawing.Geometry = rect;
        drawing.Brush = background;
        drawing.Freeze ();
        group.Children.Add ( drawing );

        drawing = new GeometryDrawing ();
        // The second layer centres the scaled rectangle. In the example above, x is (200 - 133.3)
        // / 2 = 33.3 and y is 0. The layer is filled with the window colour.
        rect = new RectangleGeometry ( new Rect ( ( width - sourceWidth * scale ) / 2 , ( height - sourceHeight * scale ) / 2 ,
                                                  sourceWidth * scale , sourceHeight * scale ) );
        rect.Freeze ();
        drawing.Geometry = rect;
        drawing.Brush = SystemColors.WindowBrush;
        group.Children.Add ( drawing );

        drawing = new GeometryDrawing ();
        rect = rect.Clone ();
        rect.Freeze ();
        // The third layer paints the live visual over the same rectangle. This brush is not
        // frozen, so it keeps following the source visual.
        var visualBrush = new VisualBrush ( source ) {
          TileMode = TileMode.None
        };
        drawing.Geometry = rect;
        drawing.Brush = visualBrush;
        group.Children.Add ( drawing );

        image.Drawing = group;
        return image;
      }

      // A snapshot of a diagram that is not active needs a Context. Without one, no image is
      // produced.
      if ( Context == null ) {
        return null;
      }
      // The context renders the diagram at the whole-pixel thumbnail size.
      return Context.CreatePreview ( Diagram , (int)width , (int)height );
    }

    /// <summary>
    /// Overview that moves the observed viewport straight to the pointer instead of leaving moves
    /// to the base Overview's own dragging.
    /// </summary>
    private class CustomOverview : Overview {
      /// <summary>
      /// A press jumps the view to the pointer. Marking the preview event handled keeps ordinary
      /// handlers of the bubbling MouseDown from running, and base.OnMouseDown is then called
      /// directly.
      /// </summary>
      protected override void OnPreviewMouseDown ( MouseButtonEventArgs e ) {
        handleMouseMove ( e );
        e.Handled = true;
        base.OnMouseDown ( e );
      }

      /// <summary>
      /// While the left button stays down, every move repositions the view, which gives dragging.
      /// </summary>
      protected override void OnMouseMove ( MouseEventArgs e ) {
        handleMouseMove ( e );
        base.OnMouseMove ( e );
      }

      /// <summary>
      /// Marking the mouse-up handled stops it from reaching the overview's ordinary handlers.
      /// </summary>
      protected override void OnPreviewMouseUp ( MouseButtonEventArgs e ) {
        e.Handled = true;
        base.OnPreviewMouseUp ( e );
      }

      /// <summary>
      /// The viewport moves only while the left button is down and both panels, the box and its
      /// visual exist. Observed is null for previews of other diagrams, so those ignore input.
      /// </summary>
      private void handleMouseMove ( MouseEventArgs e ) {
        if ( e.LeftButton == MouseButtonState.Pressed
          && Panel != null && Box != null && Box.VisualElement != null
          && Observed != null && Observed.Panel != null ) {
          moveViewport ( e.GetPosition ( Panel ) );
          e.Handled = true;
        }
      }

      private void moveViewport ( Point target ) {
        double minX = Observed.Panel.DiagramBounds.X;
        double maxX = Observed.Panel.DiagramBounds.Right - Box.VisualElement.Width;
        double minY = Observed.Panel.DiagramBounds.Y;
        double maxY = Observed.Panel.DiagramBounds.Bottom - Box.VisualElement.Height;
        // The offsets pad both sides of the panel, so the point becomes a fraction of the padded
        // width, which is then scaled into DiagramBounds. For example, with bounds X 0 and width
        // 1000, a 200-wide panel with no offset, and a click at x=50, the target is 0.25 * 1000 =
        // 250.
        target = new Point (
          Observed.Panel.DiagramBounds.X + ( target.X + Panel.HorizontalOffset ) / ( Panel.ActualWidth + Panel.HorizontalOffset * 2 ) * Observed.Panel.DiagramBounds.Width ,
          Observed.Panel.DiagramBounds.Y + ( target.Y + Panel.VerticalOffset ) / ( Panel.ActualHeight + Panel.VerticalOffset * 2 ) * Observed.Panel.DiagramBounds.Height );
        // Centres the box on the target and clamps it to the diagram bounds. With a 300-wide box,
        // 250 becomes 100, which lies within 0 to 700. If the box is wider than the diagram, maxX
        // is below minX and the result is pinned to minX.
        target = new Point ( Math.Max ( minX , Math.Min ( maxX , target.X - Box.VisualElement.Width / 2 ) ) , Math.Max ( minY , Math.Min ( maxY , target.Y - Box.VisualElement.Height / 2 ) ) );
        // Position is the top-left corner of the observed viewport, in the same units as
        // DiagramBounds.
        Observed.Panel.Position = target;
      }
    }

    /// <summary>
    /// Bound as ActiveDiagram, Diagram, then ActiveDiagramControl. The converter is one-way only.
    /// </summary>
    private class ActiveDiagramMatchingConverter : IMultiValueConverter {
      public object Convert ( object[] values , Type targetType , object parameter , CultureInfo culture ) {
        // A reference comparison of the two boxed values: any mismatch, including a null on one
        // side only, yields no observed control.
        if ( values[0] != values[1] ) {
          return null;
        }
        return values[2];
      }

      public object[] ConvertBack ( object value , Type[] targetTypes , object parameter , CultureInfo culture ) {
        throw new NotSupportedException ();
      }
    }

    /// <summary>
    /// Converts the overview panel scale into a box stroke thickness. The parameter must be a boxed
    /// double, because the cast below throws otherwise.
    /// </summary>
    private class OveriewBoxThicknessConverter : IValueConverter {
      public object Convert ( object value , Type targetType , object parameter , CultureInfo culture ) {
        var val = (double)value;
        var factor = (double)parameter;
        // A zero scale cannot be divided by, so a thickness of 1 is used instead.
        if ( val != 0 ) {
          return 1.0 / val * factor;
        } else {
          return 1.0;
        }
      }

      public object ConvertBack ( object value , Type targetType , object parameter , CultureInfo culture ) {
        throw new NotSupportedException ();
      }
    }
  }
}
