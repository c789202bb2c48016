using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für InputDialog.xaml
/// </summary>
public partial class InputDialog : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this dialog has no code-behind logic.
    /// </summary>
    public InputDialog()
    {
        InitializeComponent();
    }
}
