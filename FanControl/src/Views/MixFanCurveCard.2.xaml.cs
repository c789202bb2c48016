/*
 * Code-behind for the mix fan curve card; construction only builds the markup-declared visual tree
 * via InitializeComponent.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for MixFanCurveCard.xaml
    /// </summary>
    public partial class MixFanCurveCard : UserControl
    {
        public MixFanCurveCard()
        {
            InitializeComponent();
        }
    }
}
