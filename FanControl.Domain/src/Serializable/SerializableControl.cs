/*
 * Mutable serializable form of a fan control's settings. The start value and both step sizes have
 * nullable overrides: when SelectedActivation or SelectedCommandStep is set, its value is returned
 * instead of the stored one. The setters still write only the stored fields.
 */
using FanControl.Domain;

namespace FanControl.Serializable
{
    public class SerializableControl : IControlConfig
    {
        public bool Enable { get; set; }
        public bool IsHidden { get; set; }
        public string Name { get; set; }
        public string NickName { get; set; }
        public IFanCurveId SelectedFanCurve { get; set; }
        public int SelectedOffset { get; set; }

        private int _selectedStart;
        public int SelectedStart
        {
            // For example, SelectedActivation 30 with a stored 20 reads 30, and with
            // SelectedActivation null it reads 20.
            get => SelectedActivation ?? _selectedStart;
            set => _selectedStart = value;
        }
        public int SelectedStop { get; set; }

        public ISensorId PairedFanSensor { get; set; }
        public float SelectedCommandStepUp
        {
            // One SelectedCommandStep value, when present, overrides both the up and the down
            // step.
            get => SelectedCommandStep ?? _selectedCommandStepUp;
            set => _selectedCommandStepUp = value;
        }
        private float _selectedCommandStepUp;

        public float SelectedCommandStepDown
        {
            get => SelectedCommandStep ?? _selectedCommandStepDown;
            set => _selectedCommandStepDown = value;
        }
        private float _selectedCommandStepDown;
        /// <summary>
        /// Starts at 50 unless set, for example when deserialized data lacks the property.
        /// </summary>
        public int ManualControlValue { get; set; } = 50;
        public float Value { get; set; }
        public string Identifier { get; set; }
        public bool ManualControl { get; set; }

        public bool ForceApply { get; set; }
        public float? SelectedCommandStep { get; set; }
        public int? SelectedActivation { get; set; }
        public int MinimumPercent { get; set; }
        public CalibrationPoint[] Calibration { get; set; }
    }
}
