/*
 * Code-behind that only loads its XAML-defined content when constructed.
 */
using System.Windows.Controls;
using FanControl.Sensors;
using FanControl.ViewModels;
using FanControl.MVVM;

namespace FanControl.Views;

public partial class SensorSettings
{
    public SensorSettings() => InitializeComponent();
}
