/*
 * Code-behind for a card control that only loads its markup-defined content at construction.
 */
using System.Windows.Controls;

namespace FanControl.Views;

public partial class AutoFanCurveCard : UserControl
{
    public AutoFanCurveCard()
    {
        InitializeComponent();
    }
}
