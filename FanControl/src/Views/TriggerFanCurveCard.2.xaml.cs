/*
 * Code-behind for the trigger fan curve card; its constructor only loads the markup-defined layout
 * through InitializeComponent, nothing more.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for TriggerFanCurveCard.xaml
    /// </summary>
    public partial class TriggerFanCurveCard : UserControl
    {
        public TriggerFanCurveCard()
        {
            InitializeComponent();
        }
    }
}
