/*
 * Code-behind for a sensor card control; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für TimeAverageSensorCard.xaml
/// </summary>
public partial class TimeAverageSensorCard : UserControl
{
    public TimeAverageSensorCard()
    {
        InitializeComponent();
    }
}
