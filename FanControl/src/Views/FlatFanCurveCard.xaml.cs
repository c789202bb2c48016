/*
 * Code-behind whose constructor only loads the card's XAML.
 */
namespace FanControl.Views;

public partial class FlatFanCurveCard
{
    public FlatFanCurveCard() => InitializeComponent();
}
