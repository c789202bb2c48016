// Stand-in for ADLXWrapper (namespaces ADLXWrapper and ADLXWrapper.Bindings), the AMD driver library, which no
// registry serves here. It answers as a machine with no AMD GPU: a new ADLXWrapper.ADLXWrapper() can be made and
// disposed, but Initialize() and InitializeWithIncompatibleDriver() throw ADLXResultException with
// ADLX_RESULT.ADLX_ADL_INIT_ERROR. Only the members the project calls; the services and GPU objects are never
// created, so their members throw the same exception.
using System;
using System.Collections.Generic;
using ADLXWrapper.Bindings;

namespace ADLXWrapper.Bindings
{
    public enum ADLX_RESULT
    {
        ADLX_FAIL,
        ADLX_ORPHAN_OBJECTS,
        ADLX_NOT_SUPPORTED,
        ADLX_ADL_INIT_ERROR
    }

    public enum ADLX_GPU_TYPE
    {
        GPUTYPE_DISCRETE
    }
}

namespace ADLXWrapper
{
    public class ADLXResultException : Exception
    {
        internal ADLXResultException(ADLX_RESULT result) : base($"ADLX error: {result}") => ADLXResult = result;

        public ADLX_RESULT ADLXResult { get; }

        internal static ADLXResultException NoDevice() => new ADLXResultException(ADLX_RESULT.ADLX_ADL_INIT_ERROR);
    }

    public class ADLXWrapper : IDisposable
    {
        public void Initialize() => throw ADLXResultException.NoDevice();
        public void InitializeWithIncompatibleDriver() => throw ADLXResultException.NoDevice();
        public SystemServices GetSystemServices() => throw ADLXResultException.NoDevice();

        /// <summary>Nothing was initialised, so there is nothing to terminate.</summary>
        public void Terminate() { }
        public void Dispose() { }
    }

    public class SystemServices : IDisposable
    {
        private SystemServices() { }

        public IReadOnlyList<GPU> GetGPUs() => throw ADLXResultException.NoDevice();
        public GPUTuningService GetGPUTuningService() => throw ADLXResultException.NoDevice();
        public PerformanceMonitor GetPerformanceMonitor() => throw ADLXResultException.NoDevice();
        public void Dispose() { }
    }

    public class GPU : IDisposable
    {
        private GPU() { }

        public ADLX_GPU_TYPE Type => throw ADLXResultException.NoDevice();
        public string Name => throw ADLXResultException.NoDevice();
        public int UniqueId => throw ADLXResultException.NoDevice();
        public void Dispose() { }
    }

    public class GPUTuningService : IDisposable
    {
        private GPUTuningService() { }

        public bool IsManualFanTuningSupported(GPU gpu) => throw ADLXResultException.NoDevice();
        public ManualFanTuning GetManualFanTuning(GPU gpu) => throw ADLXResultException.NoDevice();
        public void Dispose() { }
    }

    public class ManualFanTuning : IDisposable
    {
        private ManualFanTuning() { }

        public bool SupportsTargetFanSpeed => throw ADLXResultException.NoDevice();
        public bool SupportsMinimumFanSpeed => throw ADLXResultException.NoDevice();
        public bool SupportsZeroRPM => throw ADLXResultException.NoDevice();
        public TargetFanSpeedSettings TargetFanSpeed => throw ADLXResultException.NoDevice();
        public FanTuningStatesSettings FanTuningStates => throw ADLXResultException.NoDevice();
        public bool GetZeroRPMState() => throw ADLXResultException.NoDevice();
        public void SetZeroRPM(bool enable) => throw ADLXResultException.NoDevice();
        public void Reset() => throw ADLXResultException.NoDevice();
        public void Dispose() { }

        /// <summary>An inclusive range; callers reach it as plain Range through using static ManualFanTuning.</summary>
        public struct Range
        {
            public int Min;
            public int Max;
        }

        public class TargetFanSpeedSettings
        {
            private TargetFanSpeedSettings() { }

            public Range MinimumFanSpeedRange => throw ADLXResultException.NoDevice();
            public void SetMinimumFanSpeed(int rpm) => throw ADLXResultException.NoDevice();
            public void SetTargetFanSpeed(int rpm) => throw ADLXResultException.NoDevice();
        }

        public class FanTuningStatesSettings
        {
            private FanTuningStatesSettings() { }

            public Range SpeedRange => throw ADLXResultException.NoDevice();
            public void SetFanTuningStates2(int percent) => throw ADLXResultException.NoDevice();
        }
    }

    public class PerformanceMonitor : IDisposable
    {
        private PerformanceMonitor() { }

        public IDisposable StartTracking(int intervalMs, int historySize) => throw ADLXResultException.NoDevice();
        public ManualFanTuning.Range GetHistorySizeRange() => throw ADLXResultException.NoDevice();
        public SupportedGPUMetrics GetSupportedGPUMetrics(GPU gpu) => throw ADLXResultException.NoDevice();
        public SupportedGPUMetrics1 GetSupportedGPUMetrics1(GPU gpu) => throw ADLXResultException.NoDevice();
        public SupportedGPUMetrics3 GetSupportedGPUMetrics3(GPU gpu) => throw ADLXResultException.NoDevice();
        public GPUMetricsStruct GetGPUMetricsStruct(GPU gpu) => throw ADLXResultException.NoDevice();
        public GPUMetricsStruct GetGPUMetricsStructFromTracking(GPU gpu) => throw ADLXResultException.NoDevice();
        public GPUMetricsStruct1 GetGPUMetricsStruct1(GPU gpu) => throw ADLXResultException.NoDevice();
        public GPUMetricsStruct1 GetGPUMetricsStruct1FromTracking(GPU gpu) => throw ADLXResultException.NoDevice();
        public GPUMetricsStruct3 GetGPUMetricsStruct3(GPU gpu) => throw ADLXResultException.NoDevice();
        public GPUMetricsStruct3 GetGPUMetricsStruct3FromTracking(GPU gpu) => throw ADLXResultException.NoDevice();
        public void Dispose() { }
    }

    public class SupportedGPUMetrics : IDisposable
    {
        private SupportedGPUMetrics() { }

        public bool IsSupportedGPUTemperature() => throw ADLXResultException.NoDevice();
        public bool IsSupportedFanSpeed() => throw ADLXResultException.NoDevice();
        public void Dispose() { }
    }

    public class SupportedGPUMetrics1 : IDisposable
    {
        private SupportedGPUMetrics1() { }

        public bool IsSupportedGPUMemoryTemperature() => throw ADLXResultException.NoDevice();
        public bool IsSupportedGPUIntakeTemperature() => throw ADLXResultException.NoDevice();
        public void Dispose() { }
    }

    public class SupportedGPUMetrics3 : IDisposable
    {
        private SupportedGPUMetrics3() { }

        public bool IsSupportedGPUMemoryTemperature() => throw ADLXResultException.NoDevice();
        public bool IsSupportedGPUIntakeTemperature() => throw ADLXResultException.NoDevice();
        public bool IsSupportedFanDuty() => throw ADLXResultException.NoDevice();
        public void Dispose() { }
    }

    public struct GPUMetricsStruct
    {
        public int GPUFanSpeed;
        public double GPUHotspotTemperature;
        public double GPUTemperature;
        public double GPUTotalBoardPower;
        public double GPUIntakeTemperature;
    }

    public struct GPUMetricsStruct1
    {
        public int GPUFanSpeed;
        public double GPUHotspotTemperature;
        public double GPUTemperature;
        public double GPUTotalBoardPower;
        public double GPUMemoryTemperature;
        public double GPUIntakeTemperature;
    }

    public struct GPUMetricsStruct3
    {
        public int GPUFanSpeed;
        public double GPUHotspotTemperature;
        public double GPUTemperature;
        public double GPUTotalBoardPower;
        public double GPUMemoryTemperature;
        public double GPUIntakeTemperature;
        public int GPUFanDuty;
    }
}
