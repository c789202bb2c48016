/*
 * Code-behind that only loads its XAML markup when constructed.
 */
using FanControl.ViewModels;
using System.Windows.Controls;

namespace FanControl.Views;

public partial class AlertPage
{
    public AlertPage() => InitializeComponent();
}
