/*
 * Code-behind for a WPF card control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for TimeAverageSensorCard.xaml
    /// </summary>
    public partial class TimeAverageSensorCard : UserControl
    {
        public TimeAverageSensorCard()
        {
            InitializeComponent();
        }
    }
}
