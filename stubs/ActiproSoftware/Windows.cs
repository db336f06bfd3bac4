// Stands in for the Actipro WPF shared library (ActiproSoftware.Windows): the routed event argument
// types, the custom-draw element and the namespaces the program imports. Only what src/ uses.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/ribbon", "ActiproSoftware.Windows.Controls.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/ribbon", "ActiproSoftware.Windows.Controls.Ribbon.Controls")]

namespace ActiproSoftware.Windows
{
	/// <summary>Routed event data that carries one item.</summary>
	public class ItemRoutedEventArgs<T> : RoutedEventArgs
	{
		/// <summary>Creates the data for the given routed event and item.</summary>
		public ItemRoutedEventArgs(RoutedEvent routedEvent, T item) : base(routedEvent) { Item = item; }

		/// <summary>The item the event is about.</summary>
		public T Item { get; private set; }
	}

	/// <summary>Routed event data that carries a dependency object.</summary>
	public class DependencyObjectItemRoutedEventArgs : ItemRoutedEventArgs<DependencyObject>
	{
		/// <summary>Creates the data for the given routed event and item.</summary>
		public DependencyObjectItemRoutedEventArgs(RoutedEvent routedEvent, DependencyObject item) : base(routedEvent, item) { }
	}

	/// <summary>Routed event data for a property change.</summary>
	public class PropertyChangedRoutedEventArgs<T> : RoutedEventArgs
	{
		/// <summary>Creates the data for a change from <paramref name="oldValue"/> to <paramref name="newValue"/>.</summary>
		public PropertyChangedRoutedEventArgs(RoutedEvent routedEvent, T oldValue, T newValue) : base(routedEvent)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		/// <summary>The value before the change.</summary>
		public T OldValue { get; private set; }

		/// <summary>The value after the change.</summary>
		public T NewValue { get; private set; }
	}

	/// <summary>Routed event data for an action that is about to happen.</summary>
	public class CancelRoutedEventArgs : RoutedEventArgs
	{
		/// <summary>Creates the data for the given routed event.</summary>
		public CancelRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
	}
}

namespace ActiproSoftware.Windows.Controls
{
	/// <summary>An element whose rendering is done by handlers of <see cref="CustomDraw"/>.</summary>
	public class CustomDrawElement : FrameworkElement
	{
		/// <summary>Raised on each render with the drawing context.</summary>
		public event EventHandler<CustomDrawElementCustomDrawEventArgs> CustomDraw;

		/// <summary>Lets the <see cref="CustomDraw"/> handlers draw the element.</summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			EventHandler<CustomDrawElementCustomDrawEventArgs> handler = CustomDraw;
			if (handler != null) handler(this, new CustomDrawElementCustomDrawEventArgs(this, drawingContext));
		}
	}

	/// <summary>Data for <see cref="CustomDrawElement.CustomDraw"/>.</summary>
	public class CustomDrawElementCustomDrawEventArgs : EventArgs
	{
		/// <summary>Creates the data for drawing <paramref name="element"/>.</summary>
		public CustomDrawElementCustomDrawEventArgs(FrameworkElement element, DrawingContext drawingContext)
		{
			Element = element;
			DrawingContext = drawingContext;
		}

		/// <summary>Set when the handler has drawn the element.</summary>
		public bool Handled { get; set; }

		/// <summary>The context to draw into.</summary>
		public DrawingContext DrawingContext { get; private set; }

		/// <summary>The element being drawn.</summary>
		public FrameworkElement Element { get; private set; }
	}
}

// The program imports these namespaces without using a type from them; one internal type each lets
// the using directives resolve.
namespace ActiproSoftware.Windows.Media { /// <summary>Keeps the namespace present.</summary>
	internal static class NamespaceAnchor { } }
namespace ActiproSoftware.Windows.Themes { /// <summary>Keeps the namespace present.</summary>
	internal static class NamespaceAnchor { } }
namespace ActiproSoftware.Windows.Input { /// <summary>Keeps the namespace present.</summary>
	internal static class NamespaceAnchor { } }
namespace ActiproSoftware.Windows.Extensions { /// <summary>Keeps the namespace present.</summary>
	internal static class NamespaceAnchor { } }

namespace ActiproSoftware.Products.Ribbon
{
	/// <summary>Names of the ribbon's UI strings.</summary>
	public enum SRName
	{
		/// <summary>Label of the "remove from toolbar" menu item.</summary>
		RibbonRemoveFromQuickAccessToolBarLabel,
		/// <summary>Label of the "add to toolbar" menu item.</summary>
		RibbonAddToQuickAccessToolBarLabel,
		/// <summary>Label of the "show toolbar above" menu item.</summary>
		RibbonShowAboveRibbonLabel,
		/// <summary>Label of the "show toolbar below" menu item.</summary>
		RibbonShowBelowRibbonLabel,
		/// <summary>Label of the "minimize ribbon" menu item.</summary>
		RibbonMinimizeRibbonLabel,
	}

	/// <summary>The ribbon's UI strings.</summary>
	public static class SR
	{
		/// <summary>Returns the UI string of <paramref name="name"/>.</summary>
		public static string GetString(SRName name)
		{
			switch (name)
			{
				case SRName.RibbonRemoveFromQuickAccessToolBarLabel: return "Remove from Quick Access Toolbar";
				case SRName.RibbonAddToQuickAccessToolBarLabel: return "Add to Quick Access Toolbar";
				case SRName.RibbonShowAboveRibbonLabel: return "Show Quick Access Toolbar Above the Ribbon";
				case SRName.RibbonShowBelowRibbonLabel: return "Show Quick Access Toolbar Below the Ribbon";
				default: return "Minimize the Ribbon";
			}
		}
	}
}
