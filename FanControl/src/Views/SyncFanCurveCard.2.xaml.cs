/*
 * Code-behind for the sync fan curve card; its constructor only builds the markup-declared layout
 * through InitializeComponent.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for SyncFanCurveCard.xaml
    /// </summary>
    public partial class SyncFanCurveCard : UserControl
    {
        public SyncFanCurveCard()
        {
            InitializeComponent();
        }
    }
}
