namespace FanControl.Views;

public partial class LinearFanCurveCard
{
    /// <summary>
    /// Only loads the XAML layout; this code-behind adds no logic.
    /// </summary>
    public LinearFanCurveCard() => InitializeComponent();
}
