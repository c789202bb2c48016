/*
 * Dialog control whose second constructor puts a caller-supplied control into ChildContainer and
 * makes it visible; the parameterless constructor leaves the container as the markup defines.
 */
using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für MessageDialog.xaml
/// </summary>
public partial class MessageDialog : UserControl
{
    public MessageDialog()
    {
        InitializeComponent();
    }

    public MessageDialog(UserControl _childControl)
    {
        InitializeComponent();
        ChildContainer.Children.Add(_childControl);
        ChildContainer.Visibility = System.Windows.Visibility.Visible;
    }
}
