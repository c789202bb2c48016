/*
 * Code-behind for the fan sensor card; the constructor only builds its markup-defined visual tree
 * via InitializeComponent.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for FanSensorCard.xaml
    /// </summary>
    public partial class FanSensorCard : UserControl
    {
        public FanSensorCard()
        {
            InitializeComponent();
        }
    }
}
