using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : UserControl
    {
        public InputDialog()
        {
            // Loads the dialog's XAML before any named element is used.
            InitializeComponent();
        }
    }
}
