/*
 * Provides WPF helpers for the diagram UI. The first is a MultiBinding that shows or collapses a
 * part's editing overlay, based on whether the part is selected or hovered and on its diagram. The
 * second is a palette category header that remembers whether it is expanded and notifies listeners
 * when that changes. The overlay binding feeds three relative-source values to one shared
 * converter, which leaves the decision to UIAdornerConverter.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

using Northwoods.GoXam;
using Northwoods.GoXam.Model;

using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
  #region Multibindings

  /// <summary>
  /// UI Binding that determines of an overlay should be visible, depending on the part it binds to
  /// and on the visibility aspect prescribed by the command manager.
  /// </summary>
  internal class OverlayVisibilityBinding : MultiBinding
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="OverlayVisibilityBinding"/> class.
    /// </summary>
    public OverlayVisibilityBinding()
    {
      // Values reach the converter in this order: the nearest ancestor Part's IsSelected, the same
      // Part's IsMouseOver, then the ancestor Diagram. Reordering these lines changes what
      // UIAdornerConverter receives at each position.
      Bindings.Add(new Binding("IsSelected") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Part), 1) });
      Bindings.Add(new Binding("IsMouseOver") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Part), 1) });
      // With no path and BindsDirectlyToSource set, the Diagram instance itself is the value.
      Bindings.Add(new Binding() { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Diagram), 1), BindsDirectlyToSource = true });
      // One static converter instance is shared by every binding of this type.
      Converter = ConverterInstance;
    }

    /// <summary>
    /// Overlay converter.
    /// </summary>
    private static readonly InnerConverter ConverterInstance = new InnerConverter();

    /// <summary>
    /// Converter that wraps the AdornerConverter UI Converter.
    /// </summary>
    private class InnerConverter : IMultiValueConverter
    {
      /// <summary>
      /// Adorner converter.
      /// </summary>
      private static readonly UI.Converters.UIAdornerConverter AdornerConverter = new UI.Converters.UIAdornerConverter();

      /// <summary>
      /// Multi-value convert interface method.
      /// </summary>
      /// <param name="values">The values.</param>
      /// <param name="targetType">Type of the target.</param>
      /// <param name="parameter">The parameter.</param>
      /// <param name="culture">The culture.</param>
      /// <returns></returns>
      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        // Asks the wrapped converter for a bool: true becomes Visible and false becomes Collapsed.
        // Any non-bool answer returns Binding.DoNothing, so the target keeps its current
        // visibility.
        object result = AdornerConverter.Convert(values, typeof(bool), parameter, culture);

        if (result is bool)
        {
          bool visible = (bool)result;
          return (visible) ? Visibility.Visible : Visibility.Collapsed;
        }

        return Binding.DoNothing;
      }

      /// <summary>
      /// ConvertBack interface method.
      /// </summary>
      /// <param name="value">The value.</param>
      /// <param name="targetTypes">The target types.</param>
      /// <param name="parameter">The parameter.</param>
      /// <param name="culture">The culture.</param>
      /// <returns></returns>
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
        // Returns DoNothing for every source, so changes to the target never write back to
        // IsSelected, IsMouseOver or the diagram; the result is null when no target types are
        // given.
        if (targetTypes != null)
        {
          object[] result = new object[targetTypes.Length];
          for (int i = 0; i < result.Length; i++)
          {
            result[i] = Binding.DoNothing;
          }

          return result;
        }

        return null;
      }
    }
  }

  #endregion Multibindings

  #region PaletteCategoryHeader

  /// <summary>
  /// Class which represents a category header within a palette.
  /// </summary>
  internal class PaletteCategoryHeader
  {
    /// <summary>
    /// Backing field for IsExpanded; the constructor sets it to true.
    /// </summary>
    private bool mIsExpanded;

    /// <summary>
    /// Initializes a new instance of the PaletteCategoryHeader class.
    /// </summary>
    /// <param name="categoryName">The name of this category.</param>
    public PaletteCategoryHeader(string categoryName)
    {
      this.CategoryName = categoryName;

      // categories are expanded by default
      mIsExpanded = true;
    }

    /// <summary>
    /// Gets the name of the category.
    /// </summary>
    public string CategoryName { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="PaletteCategoryHeader"/> is expanded.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if expanded; otherwise, <c>false</c>.
    /// </value>
    public bool IsExpanded
    {
      get { return mIsExpanded; }
      set
      {
        // The event fires only on a real change, so setting the same value twice raises it once.
        if (value != mIsExpanded)
        {
          mIsExpanded = value;
          OnIsExpandedChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Raises the IsExpandedChanged event.
    /// </summary>
    /// <param name="e">EventArgs that contains the event data.</param>
    protected virtual void OnIsExpandedChanged(EventArgs e)
    {
      // The handler is copied to a local so the null check and the call see the same delegate even
      // if subscribers change in between.
      EventHandler handler = IsExpandedChanged;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    /// <summary>
    /// Event that fires when the IsExpanded property changes.
    /// </summary>
    public event EventHandler IsExpandedChanged;
  }

  #endregion PaletteCategoryHeader
}
