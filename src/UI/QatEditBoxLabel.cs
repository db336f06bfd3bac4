/*
 * A TextBlock label that shows itself only when it sits inside a quick access toolbar and not
 * inside a ribbon group. The constructor binds two dependency properties to the nearest ancestor
 * of each type. Whenever either value changes, its callback reads the other property's current
 * value and passes both to update, which sets Visibility. Until a toolbar ancestor is found, the
 * label stays collapsed by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI;

/// <summary>
/// A TextBlock that is only visible when it is inside the quick access toolbar and not inside a group.
/// </summary>
internal class QatEditBoxLabel : TextBlock
{
	private static DependencyProperty QatProperty;
	public static DependencyProperty GroupProperty;

	static QatEditBoxLabel()
	{
		// Qat Property
		QatProperty = DependencyProperty.Register("Qat",
			typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.QuickAccessToolBar), typeof(QatEditBoxLabel),
			new FrameworkPropertyMetadata(null,
				new PropertyChangedCallback(OnQatChanged)));

		// Group Property
		GroupProperty = DependencyProperty.Register("Group",
			typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.Group), typeof(QatEditBoxLabel),
			new FrameworkPropertyMetadata(null,
				new PropertyChangedCallback(OnGroupChanged)));

        // These metadata overrides apply only to this type: a 2-pixel horizontal margin, vertical
        // centering, and Collapsed as the starting visibility.
        FrameworkElement.MarginProperty.OverrideMetadata(typeof(QatEditBoxLabel), new FrameworkPropertyMetadata(new Thickness(2, 0, 2, 0)));
        FrameworkElement.VerticalAlignmentProperty.OverrideMetadata(typeof(QatEditBoxLabel), new FrameworkPropertyMetadata(VerticalAlignment.Center));
        UIElement.VisibilityProperty.OverrideMetadata(typeof(QatEditBoxLabel), new FrameworkPropertyMetadata(Visibility.Collapsed));
	}

	/// <summary>
	/// Each callback takes its own property's new value and reads the other property from the
	/// element, so it does not matter which binding resolves first.
	/// </summary>
	private static void OnGroupChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
	{
		QatEditBoxLabel lControl = (d as QatEditBoxLabel);
		lControl.update( (ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.QuickAccessToolBar)lControl.GetValue( QatProperty ),
			(ActiproSoftware.Windows.Controls.Ribbon.Controls.Group)e.NewValue );
	}

	private static void OnQatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		QatEditBoxLabel lControl = (d as QatEditBoxLabel);
		lControl.update( (ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.QuickAccessToolBar)e.NewValue,
			(ActiproSoftware.Windows.Controls.Ribbon.Controls.Group)lControl.GetValue( GroupProperty ) );
	}

	public QatEditBoxLabel()
	{
		// FindAncestor with level 1 targets the nearest ancestor of that type. With no such
		// ancestor, the property keeps its null default.
		this.SetBinding(QatEditBoxLabel.QatProperty, new System.Windows.Data.Binding()
		{
			RelativeSource = new System.Windows.Data.RelativeSource
				(System.Windows.Data.RelativeSourceMode.FindAncestor,
				typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.QuickAccessToolBar), 1)
		});
		this.SetBinding(QatEditBoxLabel.GroupProperty, new System.Windows.Data.Binding()
		{
			RelativeSource = new System.Windows.Data.RelativeSource
				(System.Windows.Data.RelativeSourceMode.FindAncestor,
				typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.Group), 1)
		});
	}

	/// <summary>
	/// Updates the visiblity based on if inside QAT and if Group is null
	/// </summary>
	/// <param name="qat"></param>
	/// <param name="group"></param>
	private void update(ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.QuickAccessToolBar qat,
		ActiproSoftware.Windows.Controls.Ribbon.Controls.Group group)
	{
		// A label placed directly in the toolbar is shown. The same label inside a group within
		// the toolbar, or anywhere outside a toolbar, is collapsed.
		if (qat != null && group == null)
		{
			this.Visibility = Visibility.Visible;
		}
		else
			this.Visibility = Visibility.Collapsed;
	}
}
