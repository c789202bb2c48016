using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für MixSensorCard.xaml
/// </summary>
public partial class MixSensorCard : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this card has no code-behind logic.
    /// </summary>
    public MixSensorCard()
    {
        InitializeComponent();
    }
}
