using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für FlatFanCurveCard.xaml
/// </summary>
public partial class FlatFanCurveCard : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this card has no code-behind logic.
    /// </summary>
    public FlatFanCurveCard()
    {
        InitializeComponent();
    }
}
