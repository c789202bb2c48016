/*
 * A card control that takes a command of ControlViewModel through a dependency property, and calls
 * RaiseCanExecuteChanged on it each time the card loads.
 */
using System.Windows;
using System.Windows.Controls;

using FanControl.MVVM;
using FanControl.ViewModels;

namespace FanControl.Views;

using System.Windows;

public partial class FanIdentificationCard : System.Windows.Controls.UserControl
{
    /// <summary>
    /// The default is null, so the card can exist with no command bound.
    /// </summary>
    public static readonly DependencyProperty TestFanCommandProperty = DependencyProperty.Register(
        nameof(TestFanCommand), typeof(Command<ControlViewModel>), typeof(FanIdentificationCard), new PropertyMetadata(null));

    public Command<ControlViewModel>? TestFanCommand
    {
        get => (Command<ControlViewModel>?)GetValue(TestFanCommandProperty);
        set => SetValue(TestFanCommandProperty, value);
    }

    public FanIdentificationCard()
    {
        InitializeComponent();
        // WPF can raise Loaded more than once, for example when the card is re-added to the visual
        // tree, so the handler can run repeatedly.
        Loaded += FanIdentificationCard_Loaded;
    }

    private void FanIdentificationCard_Loaded(object sender, RoutedEventArgs e)
    {
        // If no command is bound by load time, this does nothing.
        TestFanCommand?.RaiseCanExecuteChanged();
    }
}
