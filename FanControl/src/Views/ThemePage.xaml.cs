/*
 * Code-behind that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace FanControl.Views;

public partial class ThemePage
{
    public ThemePage() => InitializeComponent();
}
