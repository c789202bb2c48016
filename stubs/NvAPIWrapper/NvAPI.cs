// Stand-in for NvAPIWrapper (namespaces NvAPIWrapper, NvAPIWrapper.GPU, NvAPIWrapper.Native.Exceptions,
// NvAPIWrapper.Native.General), the NVIDIA driver library, which no registry serves here. It answers as a machine
// with no NVIDIA GPU: NVIDIA.Initialize() throws NVIDIAApiException with Status.NvidiaDeviceNotFound, and the GPU
// lists are empty. Only the members the project calls; the GPU objects are never created, so their members throw
// the same exception.
using System;
using System.Collections.Generic;
using NvAPIWrapper.GPU;
using NvAPIWrapper.Native.Exceptions;
using NvAPIWrapper.Native.General;

namespace NvAPIWrapper
{
    public static class NVIDIA
    {
        public static void Initialize() => throw new NVIDIAApiException(Status.NvidiaDeviceNotFound);

        /// <summary>Nothing was loaded, so there is nothing to unload.</summary>
        public static void Unload() { }
    }
}

namespace NvAPIWrapper.Native.General
{
    /// <summary>
    /// Only GPUNotPowered's code is fixed by the callers (Helpers.cs treats the raw code -220 as the status that lets
    /// the caller continue, as the state controller does for GPUNotPowered); the other codes are this stand-in's own.
    /// </summary>
    public enum Status
    {
        NotSupported = -1,
        NvidiaDeviceNotFound = -2,
        GPUNotPowered = -220
    }
}

namespace NvAPIWrapper.Native.Exceptions
{
    public class NVIDIAApiException : Exception
    {
        internal NVIDIAApiException(Status status) : base($"NVIDIA API error: {status}") => Status = status;

        public Status Status { get; }
    }
}

namespace NvAPIWrapper.GPU
{
    public class PhysicalGPU
    {
        private PhysicalGPU() { }

        public static PhysicalGPU[] GetPhysicalGPUs() => new PhysicalGPU[0];

        public static PhysicalGPU[] GetTCCPhysicalGPUs() => new PhysicalGPU[0];

        public string FullName => throw NoDevice.Exception();
        public GPUArchitectInformation ArchitectInformation => throw NoDevice.Exception();
        public GPUCoolerInformation CoolerInformation => throw NoDevice.Exception();
        public GPUThermalInformation ThermalInformation => throw NoDevice.Exception();
    }

    public class GPUArchitectInformation
    {
        private GPUArchitectInformation() { }

        public string ShortName => throw NoDevice.Exception();
    }

    public class GPUCoolerInformation
    {
        private GPUCoolerInformation() { }

        public PhysicalGPU PhysicalGPU => throw NoDevice.Exception();
        public IEnumerable<GPUCooler> Coolers => throw NoDevice.Exception();
        public void RestoreCoolerSettingsToDefault(int[] coolerIds) => throw NoDevice.Exception();
        public void SetCoolerSettings(int coolerId, int level) => throw NoDevice.Exception();
    }

    public class GPUCooler
    {
        private GPUCooler() { }

        public int CoolerId => throw NoDevice.Exception();
        public int CurrentLevel => throw NoDevice.Exception();
        public int CurrentFanSpeedInRPM => throw NoDevice.Exception();
    }

    public class GPUThermalInformation
    {
        private GPUThermalInformation() { }

        public IEnumerable<GPUThermalSensor> ThermalSensors => throw NoDevice.Exception();
    }

    public class GPUThermalSensor
    {
        private GPUThermalSensor() { }

        public int SensorId => throw NoDevice.Exception();
        public string Target => throw NoDevice.Exception();
        public int CurrentTemperature => throw NoDevice.Exception();
    }

    internal static class NoDevice
    {
        public static NVIDIAApiException Exception() => new NVIDIAApiException(Status.NvidiaDeviceNotFound);
    }
}
