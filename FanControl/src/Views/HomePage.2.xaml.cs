/*
 * Scrolls the page's ScrollViewer so the newest entry of the CustomSensors or FanCurves list is
 * brought into view; both click handlers share one helper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : UserControl
    {
        public HomePage()
        {
            InitializeComponent();
        }

        private void ScrollToCustomSensors(object sender, RoutedEventArgs e)
        {
            ScrollToLatestItem(CustomSensors);
        }

        private void ScrollToFanCurves(object sender, RoutedEventArgs e)
        {
            ScrollToLatestItem(FanCurves);
        }

        private void ScrollToLatestItem(ItemsControl itemsControl)
        {
            if (itemsControl.Items.Count > 0)
            {
                var latestItem = itemsControl.Items[itemsControl.Items.Count - 1];
                // ContainerFromItem gives null while no container exists for the item yet, so the
                // scroll is skipped then.
                var container = (UIElement)itemsControl.ItemContainerGenerator.ContainerFromItem(latestItem);
                if (container != null)
                {
                    // The container's offset relative to the viewport, added to the current
                    // offset, puts its top at the viewport's top.
                    var relativePoint = container.TransformToVisual(ScrollViewer).Transform(new Point(0, 0));
                    ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + relativePoint.Y);
                }
            }
        }
    }
}
