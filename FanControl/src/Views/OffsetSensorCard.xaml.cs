using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for OffsetSensorCard.xaml
    /// </summary>
    public partial class OffsetSensorCard : UserControl
    {
        public OffsetSensorCard()
        {
            // InitializeComponent builds the visual tree declared in the XAML file.
            InitializeComponent();
        }
    }
}
