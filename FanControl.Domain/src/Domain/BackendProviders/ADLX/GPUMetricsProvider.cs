/*
 * Reads GPU sensor values through an ADLX performance monitor and exposes them as properties that
 * callers refresh with UpdateMetrics. The constructor probes which metric structures the GPU
 * supports and picks the richest one: Struct3 when fan duty is reported, Struct1 when memory
 * temperature is, otherwise the basic struct, each in a direct or FromTracking form. It then takes
 * one initial reading. Every UpdateMetrics call reads through the chosen method and copies the
 * values through one of three Update overloads. After an unexpected failure, later calls use a
 * less demanding method.
 */
using ADLXWrapper;
using Bindings = ADLXWrapper.Bindings;

namespace FanControl.Domain.BackendProviders.ADLX
{
    public class GPUMetricsProvider : IGPUMetricsProvider
    {
        private readonly ADLXWrapper.PerformanceMonitor _performanceMonitor;
        private readonly GPU _gpu;
        /// <summary>
        /// Chooses the FromTracking form of each read, and also decides where Struct1 falls back
        /// to.
        /// </summary>
        private readonly bool _useTracking;
        /// <summary>
        /// Set by the support probe and read only when the constructor picks the starting method.
        /// </summary>
        private readonly bool _useStruct1;
        private readonly bool _useStruct3;

        /// <summary>
        /// Starts at the constructor's choice and, in UpdateMetrics, only moves further down the
        /// fallback order, never back up.
        /// </summary>
        private UpdateMethod _currentUpdateMethod;

        /// <summary>
        /// Each structure has a direct read and a FromTracking read. Declaration order is not the
        /// fallback order, and the values are never compared by number.
        /// </summary>
        private enum UpdateMethod
        {
            Struct1Tracking,
            Struct1,
            StructTracking,
            Struct,
            Struct3Tracking,
            Struct3
        }

        public GPUMetricsProvider(ADLXWrapper.PerformanceMonitor performanceMonitor, GPU gpu, bool useTracking)
        {
            _performanceMonitor = performanceMonitor;
            _gpu = gpu;
            _useTracking = useTracking;

            _useStruct1 = false;
            _useStruct3 = false;

            // If the Struct3 probe throws, the Struct1 probe is skipped and all support flags stay
            // false, so the basic struct is chosen.
            try
            {
                using (var metrics = performanceMonitor.GetSupportedGPUMetrics3(gpu))
                {
                    SupportsMemoryTemperature = metrics.IsSupportedGPUMemoryTemperature();
                    SupportsIntakeTemperature = metrics.IsSupportedGPUIntakeTemperature();
                    SupportsFanDuty = metrics.IsSupportedFanDuty();

                    _useStruct3 = SupportsFanDuty;
                }

                // Overwrites the memory and intake temperature flags from the Struct3 probe with
                // the Struct1 answers. Fan duty support keeps the Struct3 answer.
                using (var metrics = performanceMonitor.GetSupportedGPUMetrics1(gpu))
                {
                    SupportsMemoryTemperature = metrics.IsSupportedGPUMemoryTemperature();
                    SupportsIntakeTemperature = metrics.IsSupportedGPUIntakeTemperature();

                    _useStruct1 = SupportsMemoryTemperature;
                }
            }
            catch
            {
                // Do nothing instead
            }

            // Example: fan duty unsupported, memory temperature supported and useTracking true
            // gives Struct1Tracking. With neither supported it gives StructTracking.
            _currentUpdateMethod = _useStruct3 ? (useTracking ? UpdateMethod.Struct3Tracking : UpdateMethod.Struct3) : _useStruct1 ? (useTracking ? UpdateMethod.Struct1Tracking : UpdateMethod.Struct1) : (useTracking ? UpdateMethod.StructTracking : UpdateMethod.Struct);

            // The first reading uses the direct call of the chosen structure even when tracking is
            // selected. A failure leaves the properties at their defaults and keeps the method.
            try
            {
                if (_currentUpdateMethod == UpdateMethod.Struct3Tracking || _currentUpdateMethod == UpdateMethod.Struct3)
                {
                    Update(_performanceMonitor.GetGPUMetricsStruct3(_gpu));
                }
                else if (_currentUpdateMethod == UpdateMethod.Struct1Tracking || _currentUpdateMethod == UpdateMethod.Struct1)
                {
                    Update(_performanceMonitor.GetGPUMetricsStruct1(_gpu));
                }
                else
                {
                    Update(_performanceMonitor.GetGPUMetricsStruct(_gpu));
                }
            }
            catch
            {
                // Do nothing instead
            }
        }

        public bool SupportsMemoryTemperature { get; }
        public bool SupportsIntakeTemperature { get; }
        public bool SupportsFanDuty { get; }

        public int GPUFanSpeed { get; private set; }
        public int GPUFanDuty { get; private set; }
        public double GPUHotspotTemperature { get; private set; }
        public double GPUTemperature { get; private set; }
        public double GPUTotalBoardPower { get; private set; }
        public double GPUMemoryTemperature { get; private set; }
        public double GPUIntakeTemperature { get; private set; }

        /// <summary>
        /// A failed read leaves the properties holding the previous values.
        /// </summary>
        public void UpdateMetrics()
        {
            try
            {
                switch(_currentUpdateMethod)
                {
                    case UpdateMethod.Struct3Tracking:
                        UpdateFromTrackingStruct3();
                        break;

                    case UpdateMethod.Struct1Tracking:
                        UpdateFromTrackingStruct1();
                        break;

                    case UpdateMethod.Struct3:
                        UpdateFromStruct3();
                        break;

                    case UpdateMethod.Struct1:
                        UpdateFromStruct1();
                        break;

                    case UpdateMethod.StructTracking:
                        UpdateFromTrackingStruct();
                        break;

                    case UpdateMethod.Struct:
                        UpdateFromStruct();
                        break;
                }
            }
            catch (ADLXResultException ex) when (ex.ADLXResult == Bindings.ADLX_RESULT.ADLX_NOT_SUPPORTED)
            {
                // Do nothing
            }
            catch (ADLXResultException ex) when (ex.ADLXResult == Bindings.ADLX_RESULT.ADLX_ADL_INIT_ERROR)
            {
                // An ADL initialization error propagates and keeps the method. An
                // ADLX_NOT_SUPPORTED result, caught just above, is ignored and the same method is
                // tried again on the next call.
                throw;
            }
            catch when (_currentUpdateMethod == UpdateMethod.Struct)
            {
                // The direct basic struct has nothing below it, so any other error reaches the
                // caller.
                throw;
            }
            catch
            {
                // Otherwise step down one level for the next call. Tracking reads drop to the
                // direct read of the same structure, Struct3 moves to Struct1Tracking, and Struct1
                // moves to StructTracking or Struct according to _useTracking. Example: with
                // tracking on, four failures in a row take Struct3Tracking to Struct3,
                // Struct1Tracking, Struct1, then StructTracking.
                switch (_currentUpdateMethod)
                {
                    case UpdateMethod.Struct3Tracking:
                        _currentUpdateMethod = UpdateMethod.Struct3;
                        break;
                    case UpdateMethod.Struct1Tracking:
                        _currentUpdateMethod = UpdateMethod.Struct1;
                        break;
                    case UpdateMethod.Struct3:
                        _currentUpdateMethod = UpdateMethod.Struct1Tracking;
                        break;
                    case UpdateMethod.Struct1:
                        if (_useTracking)
                            _currentUpdateMethod = UpdateMethod.StructTracking;
                        else
                            _currentUpdateMethod = UpdateMethod.Struct;
                        break;

                    case UpdateMethod.StructTracking:
                        _currentUpdateMethod = UpdateMethod.Struct;
                        break;
                }
            }
        }

        private void UpdateFromStruct3()
        {
            Update(_performanceMonitor.GetGPUMetricsStruct3(_gpu));
        }

        private void UpdateFromTrackingStruct3()
        {
            Update(_performanceMonitor.GetGPUMetricsStruct3FromTracking(_gpu));
        }

        private void UpdateFromStruct()
        {
            Update(_performanceMonitor.GetGPUMetricsStruct(_gpu));
        }

        /// <summary>
        /// The basic struct has no memory temperature, so it is reset to 0. GPUFanDuty keeps
        /// whatever an earlier Struct3 reading set, or 0.
        /// </summary>
        private void Update(ADLXWrapper.GPUMetricsStruct metrics)
        {
            GPUFanSpeed = metrics.GPUFanSpeed;
            GPUHotspotTemperature = metrics.GPUHotspotTemperature;
            GPUTemperature = metrics.GPUTemperature;
            GPUTotalBoardPower = metrics.GPUTotalBoardPower;
            GPUIntakeTemperature = metrics.GPUIntakeTemperature;
            GPUMemoryTemperature = 0;
        }

        /// <summary>
        /// This is the only overload that sets GPUFanDuty.
        /// </summary>
        private void Update(ADLXWrapper.GPUMetricsStruct3 metrics)
        {
            GPUFanSpeed = metrics.GPUFanSpeed;
            GPUHotspotTemperature = metrics.GPUHotspotTemperature;
            GPUTemperature = metrics.GPUTemperature;
            GPUTotalBoardPower = metrics.GPUTotalBoardPower;
            GPUIntakeTemperature = metrics.GPUIntakeTemperature;
            GPUMemoryTemperature = metrics.GPUMemoryTemperature;
            GPUFanDuty = metrics.GPUFanDuty;
        }

        private void UpdateFromTrackingStruct()
        {
            Update(_performanceMonitor.GetGPUMetricsStructFromTracking(_gpu));
        }

        private void UpdateFromStruct1()
        {
            Update(_performanceMonitor.GetGPUMetricsStruct1(_gpu));
        }

        /// <summary>
        /// Leaves GPUFanDuty unchanged.
        /// </summary>
        private void Update(ADLXWrapper.GPUMetricsStruct1 metrics)
        {
            GPUFanSpeed = metrics.GPUFanSpeed;
            GPUHotspotTemperature = metrics.GPUHotspotTemperature;
            GPUTemperature = metrics.GPUTemperature;
            GPUTotalBoardPower = metrics.GPUTotalBoardPower;
            GPUMemoryTemperature = metrics.GPUMemoryTemperature;
            GPUIntakeTemperature = metrics.GPUIntakeTemperature;
        }

        private void UpdateFromTrackingStruct1()
        {
            Update(_performanceMonitor.GetGPUMetricsStruct1FromTracking(_gpu));
        }
    }
}
