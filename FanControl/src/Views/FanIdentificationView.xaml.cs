using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for FanIdentificationView.xaml
    /// </summary>
    public partial class FanIdentificationView : UserControl
    {
        public FanIdentificationView()
        {
            // Builds the view from its XAML. Named elements exist only after this.
            InitializeComponent();
        }
    }
}
