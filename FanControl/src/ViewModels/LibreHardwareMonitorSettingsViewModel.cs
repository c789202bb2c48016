/*
 * Holds editable copies of a set of hardware category flags, a power monitor flag, a USB storage
 * exclusion flag and a storage polling interval, copied from a
 * SerializableLibreHardwareMonitorSettings and turned back into a new one by ToSettings. Every
 * property setter goes through SetProperty from the ViewModel base, so bound views are notified
 * when a value changes. The interval is held as whole seconds for editing and converted from and
 * to a TimeSpan only in the constructor and in ToSettings. ZeroRPMOverride is not kept here, so
 * whoever builds the settings must supply it.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable;
using System;

namespace FanControl.ViewModels
{
    public class LibreHardwareMonitorSettingsViewModel : ViewModel
    {
        private bool _motherboard;
        private bool _controller;
        private bool _CPU;
        private bool _GPU;
        private bool _memory;
        private bool _PSU;
        private bool _storage;
        private bool _embeddedEC;
        /// <summary>
        /// Stored as whole seconds rather than as a TimeSpan, and converted only when reading or
        /// writing the serializable settings.
        /// </summary>
        private int _storageUpdateIntervalSeconds;
        private bool _powerMonitor;
        private bool _excludeUsbStorage;

        /// <summary>
        /// Starts from a freshly constructed settings object, so the initial values are whatever
        /// that type defaults to.
        /// </summary>
        public LibreHardwareMonitorSettingsViewModel(IDispatcher dispatcher)
            : this(dispatcher, new SerializableLibreHardwareMonitorSettings())
        { }

        public LibreHardwareMonitorSettingsViewModel(IDispatcher dispatcher, SerializableLibreHardwareMonitorSettings settings)
            : base(dispatcher)
        {
            _motherboard = settings.Motherboard;
            _controller = settings.Controller;
            _CPU = settings.CPU;
            _GPU = settings.GPU;
            _memory = settings.Memory;
            _PSU = settings.PSU;
            _storage = settings.Storage;
            _embeddedEC = settings.EmbeddedEC;
            // A null StorageUpdateInterval falls back to 60 seconds; otherwise the cast truncates
            // fractional seconds, so 90.7 seconds becomes 90.
            _storageUpdateIntervalSeconds = settings.StorageUpdateInterval is { } interval
                ? (int)interval.TotalSeconds
                : 60;
            _powerMonitor = settings.PowerMonitor;
            _excludeUsbStorage = settings.ExcludeUsbStorage;
        }

        public bool PowerMonitor
        {
            get => _powerMonitor;
            set => SetProperty(ref _powerMonitor, value);
        }

        public bool EmbeddedEC
        {
            get => _embeddedEC;
            set => SetProperty(ref _embeddedEC, value);
        }

        public bool Motherboard
        {
            get => _motherboard;
            set => SetProperty(ref _motherboard, value);
        }

        public bool Controller
        {
            get => _controller;
            set => SetProperty(ref _controller, value);
        }

        public bool CPU
        {
            get => _CPU;
            set => SetProperty(ref _CPU, value);
        }

        public bool GPU
        {
            get => _GPU;
            set => SetProperty(ref _GPU, value);
        }

        public bool Memory
        {
            get => _memory;
            set => SetProperty(ref _memory, value);
        }

        public bool PSU
        {
            get => _PSU;
            set => SetProperty(ref _PSU, value);
        }

        public bool Storage
        {
            get => _storage;
            set => SetProperty(ref _storage, value);
        }

        public int StorageUpdateIntervalSeconds
        {
            get => _storageUpdateIntervalSeconds;
            set => SetProperty(ref _storageUpdateIntervalSeconds, value);
        }

        public bool ExcludeUsbStorage
        {
            get => _excludeUsbStorage;
            set => SetProperty(ref _excludeUsbStorage, value);
        }

        /// <summary>
        /// Builds a new settings object on every call. ZeroRPMOverride comes from the argument
        /// because this view model does not keep the value it was constructed with. The interval
        /// goes back through TimeSpan.FromSeconds, so 90 becomes a 90-second TimeSpan.
        /// </summary>
        public SerializableLibreHardwareMonitorSettings ToSettings(bool zeroRPMOverride)
        {
            return new SerializableLibreHardwareMonitorSettings
            {
                Motherboard = Motherboard,
                Controller = Controller,
                CPU = CPU,
                GPU = GPU,
                Memory = Memory,
                PSU = PSU,
                Storage = Storage,
                ZeroRPMOverride = zeroRPMOverride,
                EmbeddedEC = EmbeddedEC,
                StorageUpdateInterval = TimeSpan.FromSeconds(StorageUpdateIntervalSeconds),
                PowerMonitor = PowerMonitor,
                ExcludeUsbStorage = ExcludeUsbStorage
            };
        }
    }
}
