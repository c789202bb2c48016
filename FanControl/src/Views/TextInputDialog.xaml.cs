/*
 * Code-behind for a dialog whose constructor only loads its XAML layout.
 */
namespace FanControl.Views
{
    public partial class TextInputDialog
    {
        public TextInputDialog() => this.InitializeComponent();
    }
}
