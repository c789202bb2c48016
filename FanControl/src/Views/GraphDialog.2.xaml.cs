/*
 * Keeps a command-mode list box in sync with a GraphFanCurveViewModel and asks for confirmation
 * before a user's mode change reaches the view model. Changes coming from the view model are
 * pushed into the list box through SetCommandListBoxValue, whose suppression flag stops them from
 * re-triggering the confirmation. User selections open a yes/no dialog on the GraphDialogHost and
 * are then either written back to the view model or reverted in the list box.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;
using MaterialDesignThemes.Wpf;

namespace FanControl.Views;

public partial class GraphDialog : UserControl
{
    /// <summary>
    /// This is true only while code sets the list box, so OnCommandModeChanged ignores that
    /// selection change.
    /// </summary>
    private bool _ignoreCommandModeSelectionChange;

    public GraphDialog()
    {
        InitializeComponent();

        Unloaded += GraphDialog_Unloaded;
        DataContextChanged += GraphDialog_DataContextChanged;
    }

    /// <summary>
    /// Detaches both handlers so the view model's event no longer holds this control after it
    /// unloads.
    /// </summary>
    private void GraphDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        DataContextChanged -= GraphDialog_DataContextChanged;
        if (DataContext is GraphFanCurveViewModel viewModel)
            viewModel.PropertyChanged -= OnPropertyChanged;
    }

    private void GraphDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is GraphFanCurveViewModel oldViewModel) oldViewModel.PropertyChanged -= OnPropertyChanged;
        if (e.NewValue is GraphFanCurveViewModel viewModel)
        {
            viewModel.PropertyChanged += OnPropertyChanged;
            // Syncs the list box right away, because assigning a new context raises no CommandMode
            // change notification.
            SetCommandListBoxValue(viewModel.CommandMode);
        }
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != "CommandMode")
            return;

        if (DataContext is GraphFanCurveViewModel viewModel)
        {
            SetCommandListBoxValue(viewModel.CommandMode);
            return;
        }
    }

    private void OnCommandModeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_ignoreCommandModeSelectionChange)
            return;

        if (DataContext is not GraphFanCurveViewModel viewModel)
            return;

        if (CommandModeListBox.SelectedValue is not CommandMode selectedMode)
            return;

        // Only two modes are handled, so the mode to restore is taken to be the other one:
        // selecting Percent restores RPM, and selecting RPM restores Percent.
        var previous = selectedMode == CommandMode.Percent
            ? CommandMode.RPM
            : CommandMode.Percent;

        var confirmationViewModel = new MessageViewModel(viewModel.Dispatcher, () =>
        {
            DialogHost.Close("GraphDialogHost");
        })
        {
            Title = Parameters.Mode,
            Icon = (PackIconKind)190,
            Text = FanCurves.RpmModeWarning,
            OkText = Common.Yes,
            CancelText = Common.No
        };

        // Show returns a task that completes when the dialog closes. The continuation may run off
        // the UI thread, so it uses Dispatcher.Invoke before touching the view model or the list
        // box.
        DialogHost.Show(
            new MessageDialog { DataContext = confirmationViewModel },
            "GraphDialogHost"
        ).ContinueWith(_ =>
        {
            viewModel.Dispatcher.Invoke(() =>
            {
                if (confirmationViewModel.OkPressed)
                {
                    viewModel.CommandMode = selectedMode;
                }
                else
                {
                    // Declining reverts the list box without passing through the confirmation
                    // again, so the view model keeps its mode.
                    SetCommandListBoxValue(previous);
                }
            });
        });
    }

    private void SetCommandListBoxValue(CommandMode value)
    {
        _ignoreCommandModeSelectionChange = true;

        try
        {
            CommandModeListBox.SelectedValue = value;
        }
        finally
        {
            _ignoreCommandModeSelectionChange = false;
        }
    }

}
