/*
 * Code-behind that does nothing beyond loading its XAML markup.
 */
using FanControl.ViewModels;
using MaterialDesignThemes.Wpf;

namespace FanControl.Views;

public partial class GraphFanCurveCard
{
    public GraphFanCurveCard() => InitializeComponent();
}
