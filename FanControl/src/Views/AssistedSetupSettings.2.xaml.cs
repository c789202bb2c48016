/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace FanControl.Views;

/// <summary>
/// Interaktionslogik für AssistedSetupSettings.xaml
/// </summary>
public partial class AssistedSetupSettings : UserControl
{
    public AssistedSetupSettings()
    {
        InitializeComponent();
    }
}
