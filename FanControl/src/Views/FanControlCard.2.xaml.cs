/*
 * Code-behind for a card control that exposes a bindable HideCalibrationLabel flag and makes the
 * mouse wheel move a slider by one unit per wheel event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für FanControlCard.xaml
/// </summary>
public partial class FanControlCard : UserControl
{
    public static DependencyProperty HideCalibrationLabelProperty = DependencyProperty.Register("HideCalibrationLabel", typeof(bool), typeof(FanControlCard));
    public bool HideCalibrationLabel
    {
        get { return (bool)GetValue(HideCalibrationLabelProperty); }
        set { SetValue(HideCalibrationLabelProperty, value); }
    }

    public FanControlCard()
    {
        InitializeComponent();
    }

    private void Slider_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Only the sign of Delta counts, so a +120 notch and a larger fast-scroll delta both add
        // exactly 1. Marking the event handled keeps it from bubbling to an enclosing scroll
        // viewer.
        var delta = e.Delta > 0 ? 1 : -1;

        if (sender is Slider slider)
        {
            slider.Value = slider.Value + delta;
            e.Handled = true;
        }
    }
}
