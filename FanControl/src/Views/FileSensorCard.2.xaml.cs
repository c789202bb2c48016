using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für FileSensorCard.xaml
/// </summary>
public partial class FileSensorCard : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this card has no code-behind logic.
    /// </summary>
    public FileSensorCard()
    {
        InitializeComponent();
    }
}
