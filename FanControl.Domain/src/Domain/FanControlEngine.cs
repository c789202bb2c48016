/*
 * Ties fan controls to the hardware access layer, the saved configuration and a clock. The
 * constructor hooks the access layer's Initialized and Closing events, subscribes Restore to the
 * current config under SAVE_KEY, registers SerializeConfig as that key's save source, and
 * subscribes Update to the clock. Closing disposes the controls; Dispose ends the config
 * subscription and registration.
 */
using FanControl.Domain.Options;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public class FanControlEngine : IFanControlEngine, IDisposable
    {
        /// <summary>
        /// Restoring and saving use this key, so a config saved by SerializeConfig is the one
        /// Restore later receives.
        /// </summary>
        public const string SAVE_KEY = "Main";

        private readonly IComputerAccessLayer _computerAccessLayer;
        private readonly IApplicationState _state;
        private readonly IApplicationClock _clock;
        /// <summary>
        /// Disposed in Dispose to stop Restore calls for the current config.
        /// </summary>
        private readonly IDisposable _stateSubscription;
        /// <summary>
        /// Disposed in Dispose to remove SerializeConfig as the save source for SAVE_KEY.
        /// </summary>
        private readonly IDisposable _stateRegistration;

        public List<Control> Controls { get; } = new List<Control>();
        public List<IBackendSensor> FanSensors { get; } = new List<IBackendSensor>();

        public FanControlEngine(IComputerAccessLayer computerAccessLayer,
            IApplicationState state,
            IApplicationClock clock)
        {
            _computerAccessLayer = computerAccessLayer;
            _state = state;
            _clock = clock;

            _computerAccessLayer.Initialized += ComputerAccessLayer_Initialized;
            _computerAccessLayer.Closing += ComputerAccessLayer_Closing;

            _stateSubscription = state.SubscribeToCurrentConfig<SerializableFanControlConfig>(SAVE_KEY, Restore);
            _stateRegistration = state.RegisterToConfig(SAVE_KEY, SerializeConfig);

            _clock.Subscribe(Update);
        }


        private void ComputerAccessLayer_Closing()
        {
            foreach (var control in Controls)
            {
                control.Dispose();
            }
            // Cleared after disposal so no disposed control stays in the list.
            Controls.Clear();
        }

        private void ComputerAccessLayer_Initialized()
        {
            foreach (var sensor in _computerAccessLayer.ControlSensors)
            {
            }
        }

        private void Update()
        {
        }

        private void Restore(SerializableFanControlConfig config)
        {
            foreach (var item in config.Controls)
            {

            }
        }

        private SerializableFanControlConfig SerializeConfig()
        {
            return new SerializableFanControlConfig();
        }

        public void Dispose()
        {
            _stateSubscription.Dispose();

            _stateRegistration.Dispose();
        }
    }
}
