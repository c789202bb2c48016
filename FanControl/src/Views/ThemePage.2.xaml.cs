/*
 * Code-behind for the theme view; the constructor just builds the markup-defined visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for ThemePage.xaml
    /// </summary>
    public partial class ThemePage : UserControl
    {
        public ThemePage()
        {
            InitializeComponent();
        }
    }
}
