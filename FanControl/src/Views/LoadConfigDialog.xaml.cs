using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for LoadConfigDialog.xaml
    /// </summary>
    public partial class LoadConfigDialog : UserControl
    {
        public LoadConfigDialog()
        {
            // InitializeComponent builds the dialog's visual tree from XAML.
            InitializeComponent();
        }
    }
}
