/*
 * Keeps a command-mode ListBox in step with a GraphFanCurveViewModel's CommandMode in both
 * directions. When the data context changes, the dialog moves its PropertyChanged subscription to
 * the new view model and copies that model's mode into the list. Later mode changes reach the list
 * through OnPropertyChanged. A user's pick is not written back directly. A yes/no message opens in
 * GraphDialogHost, and the view model changes only on Yes; otherwise the list is reset.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using FanControl.ViewModels;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views
{
    /// <summary>
    ///     Interaction logic for GraphDialog.xaml
    /// </summary>
    public partial class GraphDialog : UserControl
    {
        /// <summary>
        /// True only while SetCommandListBoxValue writes the list, so OnCommandModeChanged can tell
        /// code-driven selection changes from user ones.
        /// </summary>
        private bool _ignoreCommandModeSelectionChange;

        public GraphDialog()
        {
            InitializeComponent();
            Unloaded += GraphDialog_Unloaded;
            DataContextChanged += GraphDialog_DataContextChanged;
        }

        // Detach from the GraphFanCurveViewModel so its PropertyChanged event
        // no longer holds onto the dialog.
        private void GraphDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            DataContextChanged -= GraphDialog_DataContextChanged;

            var viewModel = DataContext as GraphFanCurveViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= OnPropertyChanged;
            }
        }

        private void GraphDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldViewModel = e.OldValue as GraphFanCurveViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= OnPropertyChanged;
            }

            var newViewModel = e.NewValue as GraphFanCurveViewModel;
            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += OnPropertyChanged;
                // Copies the new model's mode into the list now, because the list is not otherwise
                // set from the view model.
                SetCommandListBoxValue(newViewModel.CommandMode);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GraphFanCurveViewModel.CommandMode))
            {
                // Need to update the ListBox manually since it only syncs up when the user interacts with it
                if (DataContext is GraphFanCurveViewModel viewModel)
                {
                    SetCommandListBoxValue(viewModel.CommandMode);
                }
            }
        }

        /// <summary>
        /// Runs when the list selection changes. The picked mode reaches the view model only after
        /// the user confirms.
        /// </summary>
        private void OnCommandModeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreCommandModeSelectionChange)
            {
                return;
            }

            if (DataContext is not GraphFanCurveViewModel viewModel)
            {
                return;
            }

            CommandMode selectedMode;
            if (CommandModeListBox.SelectedValue is CommandMode m)
            {
                selectedMode = m;
            }
            else
            {
                // Nothing is selected, this can happen if we have an unknown value
                return;
            }

            // ComboBox.SelectedValue only goes back to the previous value when the window closes
            // Thus we have to do the ListBox.SelectedValue work ourselves
            CommandMode previousMode;
            // The previous mode is taken as the other mode. Picking RPM restores Percent on No,
            // and so does any pick other than Percent.
            if (selectedMode == CommandMode.Percent)
            {
                previousMode = CommandMode.RPM;
            }
            else
            {
                previousMode = CommandMode.Percent;
            }

            // The close callback shuts the dialog in the same host that the message is shown in.
            var confirmationViewModel = new MessageViewModel(viewModel.Dispatcher, () => DialogHost.Close("GraphDialogHost"))
            {
                Title = FanControl.Resources.Parameters.Mode,
                Icon = PackIconKind.Warning,
                Text = FanControl.Resources.FanCurves.RpmModeWarning,
                OkText = FanControl.Resources.Common.Yes,
                CancelText = FanControl.Resources.Common.No
            };

            DialogHost.Show(new MessageDialog
            {
                DataContext = confirmationViewModel
            }, "GraphDialogHost").ContinueWith(_ =>
            {
                // The continuation may run off the UI thread, so the result is applied through the
                // view model's dispatcher.
                viewModel.Dispatcher.Invoke(() =>
                {
                    if (confirmationViewModel.OkPressed)
                    {
                        viewModel.CommandMode = selectedMode;
                    }
                    else
                    {
                        // On No, the list goes back to the old mode without reopening this
                        // confirmation, because the ignore flag is raised.
                        SetCommandListBoxValue(previousMode);
                    }
                });
            });
        }

        /// <summary>
        /// Raises the ignore flag around the assignment. The finally block clears the flag even if
        /// the assignment throws.
        /// </summary>
        private void SetCommandListBoxValue(CommandMode value)
        {
            // Need to stop the RPM mode bound property changing call from recursively occurring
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
}
