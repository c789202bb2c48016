/*
 * Code-behind for the about view, with no logic of its own.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : UserControl
    {
        public AboutPage()
        {
            // InitializeComponent builds the visual tree declared in the markup.
            InitializeComponent();
        }
    }
}
