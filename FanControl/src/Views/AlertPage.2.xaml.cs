using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for AlertPage.xaml
    /// </summary>
    public partial class AlertPage : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML content and must run first.
        /// </summary>
        public AlertPage()
        {
            InitializeComponent();
        }
    }
}
