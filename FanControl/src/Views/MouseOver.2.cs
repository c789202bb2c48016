/*
 * Attached property that gives a Control a hover foreground. Setting a Brush wires MouseEnter to
 * apply it and MouseLeave to drop it, and the wiring is removed when the control unloads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FanControl.Views
{
    internal static class MouseOver
    {
        /// <summary>
        /// The default is white, but the change callback runs only when a value is actually
        /// assigned, so a control never given a value gets no hover handlers.
        /// </summary>
        public static readonly DependencyProperty ForegroundColor =
            DependencyProperty.RegisterAttached(nameof(ForegroundColor), typeof(Brush), typeof(MouseOver), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White), FrameworkPropertyMetadataOptions.AffectsRender, OnChange));

        public static Brush GetForegroundColor(Control target)
        {
            return (Brush)target.GetValue(ForegroundColor);
        }

        public static void SetForegroundColor(Control target, Brush value)
        {
            target.SetValue(ForegroundColor, value);
        }

        private static void OnChange(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject is Control control && eventArgs.NewValue is Brush)
            {
                // This local function captures this control, so Unloaded can detach the same
                // handlers, including itself.
                void OnUnload(object sender, RoutedEventArgs args)
                {
                    control.Unloaded -= OnUnload;
                    control.MouseEnter -= Control_MouseEnter;
                    control.MouseLeave -= Control_MouseLeave;
                }

                control.Unloaded += OnUnload;

                // A null Background is not hit-testable in WPF, so a transparent brush is filled
                // in to make the mouse events fire over the control's empty areas as well.
                control.Background = control.Background ?? new SolidColorBrush(Colors.Transparent);
                control.MouseEnter += Control_MouseEnter;
                control.MouseLeave += Control_MouseLeave;
            }
        }

        private static void Control_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Control control)
            {
                control.Foreground = GetForegroundColor(control);
            }
        }

        private static void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Control control)
            {
                // Clearing the local value lets the style, trigger or inherited foreground apply
                // again, with no need to remember the previous brush.
                control.ClearValue(Control.ForegroundProperty);
            }
        }
    }
}
