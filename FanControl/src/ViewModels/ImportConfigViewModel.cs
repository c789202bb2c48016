/*
 * Builds the dialog for choosing what to import from a config file. It fills the title, button
 * texts and body text from resources and wraps each offered custom sensor and fan curve in a
 * Selection that starts checked. It also provides commands that check or uncheck every entry in
 * both lists at once. ErrorString carries an optional message passed in by the caller and is null
 * by default.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

using ConfigDialogs = FanControl.Resources.ConfigDialogs;
using HomePage = FanControl.Resources.HomePage;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels
{
    public class ImportConfigViewModel : MessageViewModel
    {
        public ImportConfigViewModel(string fileName, IEnumerable<ISensorConfig> customSensors, IEnumerable<IFanCurveId> fanCurves, IDispatcher dispatcher, IDialogService dialogService, string errorString = null) : base(dispatcher, dialogService)
        {
            // TrimEnd removes any trailing periods from the resource text, so the title never ends
            // with a dot.
            Title = HomePage.ImportFromConfig.TrimEnd('.');
            OkText = ConfigDialogs.Import;
            CancelText = ConfigDialogs.Cancel;
            Icon = PackIconKind.Application;
            Text = string.Format(ConfigDialogs.ImportDialogText, fileName);

            // Items is empty after the base constructor runs, so this view model becomes the only
            // entry in the dialog's Items list.
            Items.Add(this);

            // Each input sequence is enumerated once, here, and the wrappers are created with
            // selected = true, so every sensor and curve starts checked.
            CustomSensors.AddRange(customSensors.Select(x => new Selection<ISensorConfig>(dispatcher, x, true)));
            FanCurves.AddRange(fanCurves.Select(x => new Selection<IFanCurveId>(dispatcher, x, true)));
            ErrorString = errorString;

            SelectAllCommand = new Command(SelectAll);
            DeselectAllCommand = new Command(DeselectAll);
        }

        private void DeselectAll() => SetSelectedForAll(false);

        private void SelectAll() => SetSelectedForAll(true);

        /// <summary>
        /// Each assignment goes through Selection.Selected, which uses SetProperty, so bound
        /// checkboxes follow the bulk change.
        /// </summary>
        private void SetSelectedForAll(bool selected)
        {
            foreach (var sensor in CustomSensors)
            {
                sensor.Selected = selected;
            }

            foreach (var fanCurve in FanCurves)
            {
                fanCurve.Selected = selected;
            }
        }

        public ObservableCollection<Selection<ISensorConfig>> CustomSensors { get; } = new ObservableCollection<Selection<ISensorConfig>>();

        public ObservableCollection<Selection<IFanCurveId>> FanCurves { get; } = new ObservableCollection<Selection<IFanCurveId>>();

        public System.Windows.Input.ICommand SelectAllCommand { get; }

        public System.Windows.Input.ICommand DeselectAllCommand { get; }

        public string ErrorString { get; }
    }
}
