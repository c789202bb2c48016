using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : UserControl
    {
        public ProgressDialog()
        {
            // Loads the XAML markup. Named elements are null before this.
            InitializeComponent();
        }
    }
}
