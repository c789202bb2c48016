using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for MixSensorCard.xaml
    /// </summary>
    public partial class MixSensorCard : UserControl
    {
        public MixSensorCard()
        {
            // Loads the card's XAML markup before any named element is used.
            InitializeComponent();
        }
    }
}
