using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für OffsetSensorCard.xaml
/// </summary>
public partial class OffsetSensorCard : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this card has no code-behind logic.
    /// </summary>
    public OffsetSensorCard()
    {
        InitializeComponent();
    }
}
