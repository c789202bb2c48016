/*
 * View code-behind whose constructor only builds the control from its XAML markup.
 */
using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für FanIdentificationView.xaml
/// </summary>
public partial class FanIdentificationView : UserControl
{
    public FanIdentificationView()
    {
        InitializeComponent();
    }
}
