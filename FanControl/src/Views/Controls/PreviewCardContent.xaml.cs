/*
 * Code-behind for the PreviewCardContent user control; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views.Controls
{
    /// <summary>
    /// Interaction logic for PreviewCardContent.xaml
    /// </summary>
    public partial class PreviewCardContent : UserControl
    {
        public PreviewCardContent()
        {
            InitializeComponent();
        }
    }
}
