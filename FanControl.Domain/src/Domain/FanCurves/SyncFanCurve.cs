/*
 * Follows another control's speed. In RPM mode it reads the speed sensor paired with the selected
 * control; otherwise it reads the control's own value. It then applies an offset, either as a
 * percentage or added directly. The control is found by id in one repository, and the paired
 * sensor is found in a second repository using the id stored in the control's config. Both are
 * looked up again when either repository's entities change, and the paired sensor is also looked
 * up again when the control's config changes. Dispose detaches all three subscriptions.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain.FanCurves
{
    public class SyncFanCurve : ConfigurableBaseFanCurve<ISyncFanCurveConfig>, IDisposable
    {
        private readonly ISensorRepository<IConfiguredSensor<IControlConfig>> _controlRepository;
        private readonly ISensorRepository<ISensorSource> _pairedFanSensorsRepository;
        private IConfiguredSensor<IControlConfig>? _selectedControl;
        private ISensorSource? _selectedPairedSpeedSensor;
        public SyncFanCurve(ISyncFanCurveConfig syncFanCurve, ISensorRepository<IConfiguredSensor<IControlConfig>> controlRepository, ISensorRepository<ISensorSource> pairedFanSensorsRepository) : base(syncFanCurve)
        {
            _controlRepository = controlRepository;
            _pairedFanSensorsRepository = pairedFanSensorsRepository;
            _controlRepository.AvailableEntitiesChanged += UpdateControl;
            _pairedFanSensorsRepository.AvailableEntitiesChanged += UpdateSpeed;
            OnUpdateConfig(syncFanCurve);
        }

        protected override void OnUpdateConfig(ISyncFanCurveConfig config)
        {
            UpdateControl();
            UpdateSpeed();
            base.OnUpdateConfig(config);
        }

        public void Dispose()
        {
            _controlRepository.AvailableEntitiesChanged -= UpdateControl;
            _pairedFanSensorsRepository.AvailableEntitiesChanged -= UpdateSpeed;
            if (_selectedControl != null)
            {
                _selectedControl.ConfigChanged -= UpdateSpeed;
            }
        }

        protected override float? UpdateCommand(float? previousCommand)
        {
            // Either source can be null, and a null value passes through both offset formulas to a
            // null command.
            float? originalSpeed = Config.CommandMode switch
            {
                CommandMode.RPM => _selectedPairedSpeedSensor?.Value,
                _ => _selectedControl?.Value
            };
            if (Config.Proportional)
            {
                // Percentage offset: a value of 50 with an offset of 10 gives 55, and with an
                // offset of -20 gives 40.
                return originalSpeed * (1 + (Config.SelectedOffset / 100f));
            }
            else
            {
                // Absolute offset: a value of 50 with an offset of 10 gives 60.
                return originalSpeed + Config.SelectedOffset;
            }
        }

        private void UpdateControl()
        {
            if (_selectedControl != null)
            {
                _selectedControl.ConfigChanged -= UpdateSpeed;
            }

            _selectedControl = _controlRepository.Get(Config.SelectedControl);

            if (_selectedControl != null)
            {
                _selectedControl.ConfigChanged += UpdateSpeed;
            }

            // The paired sensor id lives in the control's config, so the sensor must be looked up
            // again after the control changes.
            UpdateSpeed();
        }

        private void UpdateSpeed()
        {
            // Without a control, or when the control has no paired sensor, the speed source is
            // cleared and RPM mode yields null.
            _selectedPairedSpeedSensor = _selectedControl?.Config.PairedFanSensor != null ? _pairedFanSensorsRepository.Get(_selectedControl?.Config.PairedFanSensor) : null;
        }
    }
}
