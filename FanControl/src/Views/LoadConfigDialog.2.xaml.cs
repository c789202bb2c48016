using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für LoadConfigDialog.xaml
/// </summary>
public partial class LoadConfigDialog : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this dialog has no code-behind logic.
    /// </summary>
    public LoadConfigDialog()
    {
        InitializeComponent();
    }
}
