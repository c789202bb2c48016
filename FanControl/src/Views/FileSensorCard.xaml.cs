using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for FileSensorCard.xaml
    /// </summary>
    public partial class FileSensorCard : UserControl
    {
        public FileSensorCard()
        {
            // InitializeComponent loads the XAML, so named elements exist only afterwards.
            InitializeComponent();
        }
    }
}
