/*
 * Attached property that changes a control's foreground to a chosen brush while the mouse is over
 * it. Setting the property to a brush hooks MouseEnter and MouseLeave on the control. On enter,
 * the attached brush is written into Foreground. On leave, that local value is cleared so the
 * styled or inherited foreground returns. The handlers are removed again when the control unloads.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace FanControl.Views;

internal static class MouseOver
{
    /// <summary>
    /// The default white value alone does not raise OnChange. Because the value inherits, a brush
    /// set on an ancestor reaches descendants, but only Control instances get hover handling.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ForegroundColor =
        System.Windows.DependencyProperty.RegisterAttached("ForegroundColor", typeof(Brush), typeof(MouseOver),
            new System.Windows.FrameworkPropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.White), System.Windows.FrameworkPropertyMetadataOptions.Inherits, OnChange));

    private static void OnChange(System.Windows.DependencyObject dependencyObject, System.Windows.DependencyPropertyChangedEventArgs eventArgs)
    {
        if (dependencyObject is Control control && eventArgs.NewValue is Brush)
        {
            System.Windows.RoutedEventHandler? unloaded = null;
            unloaded = (sender, args) =>
            {
                control.Unloaded -= unloaded;
                control.MouseEnter -= Control_MouseEnter;
                control.MouseLeave -= Control_MouseLeave;
            };
            control.Unloaded += unloaded;
            // A transparent background replaces a null one, because WPF does not hit-test a null
            // background, so mouse events would fire only over content.
            control.Background = control.Background ?? new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            control.MouseEnter += Control_MouseEnter;
            control.MouseLeave += Control_MouseLeave;
        }
    }

    private static void Control_MouseEnter(object? sender, System.Windows.Input.MouseEventArgs e)
    {
        if (sender is not Control control)
            return;

        control.Foreground = GetForegroundColor(control);
    }

    private static void Control_MouseLeave(object? sender, System.Windows.Input.MouseEventArgs e)
    {
        if (sender is not Control control)
            return;

        // Clearing the local value, rather than saving and restoring the old foreground, lets
        // styles or inheritance supply the normal color again.
        control.ClearValue(Control.ForegroundProperty);
    }

    public static Brush GetForegroundColor(Control target)
    {
        return (Brush)target.GetValue(ForegroundColor);
    }

    public static void SetForegroundColor(Control target, Brush value)
    {
        target.SetValue(ForegroundColor, value);
    }
}
