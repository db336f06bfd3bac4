/*
 * Keeps a link route's DataContext equal to the DataContext of its CustomLinkPanel. Metadata
 * overrides registered once for this type run one callback when the route is replaced and another
 * when the panel's DataContext changes. Each callback copies the panel's current context onto the
 * route.
 */
using System.Web;
using Northwoods.GoXam.Tool;
using Northwoods.GoXam;
using System.Windows;
using System.Windows.Controls;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using System.Windows.Threading;

namespace Ralbevio.LannoRex.Sketch.UI
{
    class CustomLinkPanel : LinkPanel
    {
        static CustomLinkPanel()
        {
            // OverrideMetadata applies only to CustomLinkPanel, so other LinkPanel instances keep
            // the default behavior.
            Link.RouteProperty.OverrideMetadata(typeof(CustomLinkPanel),
                new FrameworkPropertyMetadata(OnRouteChanged));

            System.Windows.FrameworkElement.DataContextProperty.OverrideMetadata(typeof(CustomLinkPanel),
                new FrameworkPropertyMetadata(OnDataContextChanged));
        }
        private static void OnRouteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Route newRoute = e.NewValue as Route;

            // The FE.DataContext propety change callback won't be called when
            // we set dataContext on the parent panel so we need to set
            // the route manually.
            if (newRoute != null)
                newRoute.DataContext = ((CustomLinkPanel)d).DataContext;
        }

        private static void OnDataContextChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            CustomLinkPanel panel = (CustomLinkPanel)d;
            // The route may not exist yet; OnRouteChanged copies the context once it is set.
            Route route = Link.GetRoute(d);

            if (route != null)
                route.DataContext = panel.DataContext;
        }

        public CustomLinkPanel()
        {
        }
    }
}
