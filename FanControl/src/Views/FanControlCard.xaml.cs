/*
 * Code-behind that loads the card's XAML and adds a bindable HideCalibrationLabel flag for the
 * markup. A wheel handler steps a Slider by exactly one unit per notch.
 */
using FanControl.ViewModels;
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FanControl.Views;

public partial class FanControlCard
{
    /// <summary>
    /// Registering a dependency property lets XAML bind, style or trigger on HideCalibrationLabel;
    /// it defaults to false.
    /// </summary>
    public static DependencyProperty HideCalibrationLabelProperty =
        DependencyProperty.Register(nameof(HideCalibrationLabel), typeof(bool), typeof(FanControlCard), new PropertyMetadata(default(bool)));

    public bool HideCalibrationLabel 
    {
        get => (bool)GetValue(HideCalibrationLabelProperty);
        set => SetValue(HideCalibrationLabelProperty, value);
    }
    public FanControlCard() => InitializeComponent();

    private void Slider_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Only the direction counts. Any positive Delta adds 1 and any other Delta, including 0,
        // subtracts 1, so a 120-unit notch moves one step.
        var delta = e.Delta > 0 ? 1 : -1;

        if(sender is Slider slider)
        {
            slider.Value += delta;
            // Marking the event handled stops it bubbling further, so an enclosing scroller does
            // not also scroll.
            e.Handled = true;
        }
    }
}
