using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for SensorSettings.xaml
    /// </summary>
    public partial class SensorSettings : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML content and must run first.
        /// </summary>
        public SensorSettings()
        {
            InitializeComponent();
        }
    }
}
