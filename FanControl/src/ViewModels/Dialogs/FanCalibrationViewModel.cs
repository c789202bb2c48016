using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.MVVM;

using MaterialDesignThemes.Wpf;

using ControlCard = FanControl.Resources.ControlCard;
using Dialogs = FanControl.Resources.Dialogs;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Manual calibration of one control: the user sets the manual value, records the speed the
    /// paired fan reaches there as a point, and edits or deletes points. OK is enabled only while the
    /// table holds at least two points whose speeds rise with the command.
    /// </summary>
    public class FanCalibrationViewModel : MessageViewModel, IDisposable
    {
        public FanCalibrationViewModel(IDispatcher dispatcher, IDialogService dialogService, ControlViewModel control) : base(dispatcher, dialogService)
        {
            _dispatcher = dispatcher;
            Control = control;

            Title = ControlCard.ManualFanCalibration;
            Text = Dialogs.CalibrationControlCardInstructions;
            Icon = PackIconKind.Cog;
            CancelVisible = true;
            // The dialog adds itself to Items so the dialog view can render its table.
            Items.Add(this);

            Points.CollectionChanged += Points_CollectionChanged;
            foreach (var point in control.Calibration ?? Array.Empty<CalibrationPoint>())
            {
                Points.Add(new CalibrationPointViewModel(dispatcher, point.Command, point.Rpm, RemovePoint));
            }

            // An empty table is not valid either: OK waits for two points.
            Validate();

            AddPointCommand = new Command(AddPoint);
        }

        public ControlViewModel Control { get; }

        public ObservableCollection<CalibrationPointViewModel> Points { get; } = new ObservableCollection<CalibrationPointViewModel>();

        /// <summary>
        /// Records the paired fan's current speed at the control's current manual value; a point at
        /// the same command is replaced.
        /// </summary>
        public ICommand AddPointCommand { get; }

        /// <summary>
        /// Why OK is disabled, or null while the table is valid.
        /// </summary>
        public new string Error { get => _error; private set => SetProperty(ref _error, value); }

        /// <summary>
        /// The points ordered by command.
        /// </summary>
        public CalibrationPoint[] GetCalibration() => Points.OrderBy(p => p.Command).Select(p => p.ToCalibrationPoint()).ToArray();

        protected override bool OkCommandCanExecute() => Error == null;

        private void AddPoint()
        {
            var command = (int)Math.Round((double)Control.ManualControlValue);

            foreach (var existing in Points.Where(p => p.Command == command).ToArray())
            {
                Points.Remove(existing);
            }

            Points.Add(new CalibrationPointViewModel(_dispatcher, command, Control.PairedFanSensor?.Value, RemovePoint));
        }

        private void RemovePoint(CalibrationPointViewModel point) => Points.Remove(point);

        private void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var point in e.OldItems?.OfType<CalibrationPointViewModel>() ?? Enumerable.Empty<CalibrationPointViewModel>())
            {
                point.PropertyChanged -= Point_PropertyChanged;
            }

            foreach (var point in e.NewItems?.OfType<CalibrationPointViewModel>() ?? Enumerable.Empty<CalibrationPointViewModel>())
            {
                point.PropertyChanged += Point_PropertyChanged;
            }

            Validate();
        }

        private void Point_PropertyChanged(object sender, PropertyChangedEventArgs e) => Validate();

        private void Validate()
        {
            var ordered = GetCalibration();

            if (ordered.Length < 2)
            {
                Error = Dialogs.TwoPointsRequired;
            }
            else if (ordered.Zip(ordered.Skip(1), (a, b) => (b.Rpm ?? 0) < (a.Rpm ?? 0)).Any(x => x))
            {
                Error = Dialogs.CalibrationRpmAscendingError;
            }
            else
            {
                Error = null;
            }

            RaiseOkCommandCanExecuteChanged();
        }

        public void Dispose()
        {
            Points.CollectionChanged -= Points_CollectionChanged;

            foreach (var point in Points)
            {
                point.PropertyChanged -= Point_PropertyChanged;
            }
        }

        private readonly IDispatcher _dispatcher;

        private string _error;
    }
}
