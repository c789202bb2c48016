/*
 * Code-behind whose constructor only loads the XAML-defined content through InitializeComponent.
 */
using FanControl.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views;

public partial class AboutPage
{
    public AboutPage() => InitializeComponent();
}
