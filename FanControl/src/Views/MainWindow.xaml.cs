using System.Windows;
using FanControl.Views;

namespace FanControl;

/// <summary>
/// The main window: menu, the five tab pages and the root dialog host. MainWindowService creates it with the
/// MainWindowViewModel as DataContext.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// The card templates are registered before the first window, since each template control copies the
    /// registrations when it is built.
    /// </summary>
    static MainWindow() => ViewTemplates.Register();

    public MainWindow() => InitializeComponent();
}
