using System.Linq;

using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    public partial class MixFanCurveViewModel
    {
        /// <summary>
        /// Picking a curve adds it to the mix. The mix itself, a curve already in it and a mix that contains this one
        /// are refused with an error.
        /// </summary>
        public IFanCurveId SelectedFanCurve
        {
            get => null;
            set
            {
                if (value == null)
                    return;

                var refused = value.Name == Name
                    || _selectedFanCurves.Any(x => x.FanCurve.Name == value.Name)
                    || (value is IMixFanCurveConfig mix && (mix.SelectedFanCurves.Any(x => x?.Name == Name) || GetMixedRecursive(mix).Any(x => x.SelectedFanCurves.Any(y => y?.Name == Name))));

                if (refused)
                    ShowError(value);
                else
                    AddFanCurve(value);

                // The picker goes back to empty.
                BeginInvoke(() => RaisePropertyChanged(nameof(SelectedFanCurve)));
            }
        }

        /// <summary>
        /// The selection keeps the curves wanted by the config; an entry that is still only a stored id is replaced by
        /// the live curve of that name once the curve exists.
        /// </summary>
        private void UpdateSelectedFromWanted()
        {
            for (int i = 0; i < _selectedFanCurves.Count; i++)
            {
                var item = _selectedFanCurves[i];
                if (item.FanCurve is IFanCurveViewModel)
                    continue;

                var fanCurve = _availableFanCurves.FirstOrDefault(fc => fc.Name == item.FanCurve.Name);
                if (fanCurve == null)
                    continue;

                item.CommandModeChanged -= OnSelectedCurveCommandModeChanged;
                item.Dispose();

                var mixItem = new MixItemViewModel(_dispatcher, fanCurve, RemoveFanCurve);
                mixItem.CommandModeChanged += OnSelectedCurveCommandModeChanged;
                _selectedFanCurves[i] = mixItem;
            }

            RaisePropertyChanged(nameof(CommandMode));
        }

        /// <summary>
        /// Runs on each application clock tick, so the displayed target follows the live command.
        /// </summary>
        private void UpdateCurrentCommandTarget() => CurrentCommandTarget = GetCommand();
    }
}
