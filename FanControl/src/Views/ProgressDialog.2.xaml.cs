using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für ProgressDialog.xaml
/// </summary>
public partial class ProgressDialog : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this dialog has no code-behind logic.
    /// </summary>
    public ProgressDialog()
    {
        InitializeComponent();
    }
}
