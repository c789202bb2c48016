/*
 * Code-behind for the linear fan curve card; the constructor just loads its markup-defined layout
 * through InitializeComponent and adds nothing.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for LinearFanCurveCard.xaml
    /// </summary>
    public partial class LinearFanCurveCard : UserControl
    {
        public LinearFanCurveCard()
        {
            InitializeComponent();
        }
    }
}
