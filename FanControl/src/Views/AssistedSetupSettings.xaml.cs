/*
 * Code-behind for a WPF user control; the constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using FanControl.Plugins;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for AssistedSetupSettings.xaml
    /// </summary>
    public partial class AssistedSetupSettings : UserControl
    {
        public AssistedSetupSettings()
        {
            InitializeComponent();
        }
    }
}
