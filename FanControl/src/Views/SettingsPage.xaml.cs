/*
 * Code-behind for a page; the constructor just loads its XAML markup.
 */
using FanControl.MVVM;
using LibreHardwareMonitor.PawnIo;
using Microsoft.Win32.TaskScheduler;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views;

public partial class SettingsPage
{
    public SettingsPage() => InitializeComponent();
}
