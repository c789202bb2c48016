using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML content and must run first.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
