// Stand-in for GongSolutions.Wpf.DragDrop's helper namespace GongSolutions.Wpf.DragDrop.Utilities, which no registry
// serves here (the program names the namespace in a using). It holds the one tree helper DragDrop.cs needs.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>The visual parent of a visual, else the logical parent (e.g. of a Run inside a TextBlock); null at the root.</summary>
        public static DependencyObject? GetVisualParent(this DependencyObject element)
        {
            return element is Visual || element is Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
    }
}
