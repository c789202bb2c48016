/*
 * Code-behind whose constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views;

public partial class TriggerFanCurveCard
{
    public TriggerFanCurveCard() => InitializeComponent();
}
