using FanControl.Plugins;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views;

public partial class HomePage
{
    public HomePage() => InitializeComponent();

    private void ScrollToCustomSensors(object sender, RoutedEventArgs e)
    {
        ScrollToLatestItem(CustomSensors);
    }

    private void ScrollToFanCurves(object sender, RoutedEventArgs e)
    {
        ScrollToLatestItem(FanCurves);
    }

    /// <summary>
    /// Brings the last item's top edge to the top of the page's scroll viewer.
    /// </summary>
    private void ScrollToLatestItem(ItemsControl itemsControl)
    {
        if (itemsControl.Items.Count > 0)
        {
            // Get the latest item in the collection
            var latestItem = itemsControl.Items[itemsControl.Items.Count - 1];

            // Get the container for the latest item
            var container = (UIElement)itemsControl.ItemContainerGenerator.ContainerFromItem(latestItem);

            // With an empty list, or no container yet for the last item, the page stays where it
            // is.
            if (container != null)
            {
                // Get the coordinates of the container relative to the ScrollViewer
                var containerPosition = container.TransformToVisual(ScrollViewer).Transform(new Point(0, 0));

                // Scroll to the position of the container
                ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + containerPosition.Y);
            }
        }
    }
}
