using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für CheckboxDialogItem.xaml
/// </summary>
public partial class CheckboxDialogItem : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML layout; this item has no code-behind logic.
    /// </summary>
    public CheckboxDialogItem()
    {
        InitializeComponent();
    }
}
