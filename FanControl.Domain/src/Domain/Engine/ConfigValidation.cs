/*
 * Checks that the references stored in sensor, fan curve, file sensor and control configurations
 * still resolve, and returns Error records for the ones that do not. Each method takes one
 * configuration plus the repository its reference must be found in. It looks the reference up with
 * Get and treats a null result as missing. An unset (null) reference is not an error. Every method
 * returns either an empty array or a single Error, so callers can concatenate results across all
 * configurations.
 */
using System.Collections.Generic;
using System.Linq;
using FanControl.Domain.Interfaces;
using FanControl.Plugins;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Engine
{
    public class ConfigValidation
    {
        /// <summary>
        /// A null SelectedTempSource means no source is chosen and passes. Otherwise the error
        /// arguments are the average's nickname followed by the missing source identifier.
        /// </summary>
        public IReadOnlyCollection<Error> ValidateTimeAverage(ITimeAverageSensorConfig average, ISensorRepository<ISensorSource> allTemperatureSensorsRepository)
        {
            if (average.SelectedTempSource != null && allTemperatureSensorsRepository.Get(average.SelectedTempSource) == null)
            {
                return new Error[]{new (ErrorType.MissingSensorTimeAverage, average.NickName, average.SelectedTempSource.Identifier)};
            }
            
            return [];
        }
        
        public IReadOnlyCollection<Error> ValidateOffsetSensor(IOffsetSensorConfig offset, ISensorRepository<ISensorSource> allTemperatureSensorsRepository)
        {
            if (offset.SelectedTempSource != null && allTemperatureSensorsRepository.Get(offset.SelectedTempSource) == null)
            {
                return new Error[]{ new(ErrorType.MissingSensorOffset, offset.NickName, offset.SelectedTempSource.Identifier) };
            }

            return [];
        }
        
        public IReadOnlyCollection<Error> ValidateMixSensor(IMixSensorConfig mix, ISensorRepository<ISensorSource> allTemperatureSensorsRepository)
        {
            // AllowMissingSensor lets the mix run with absent inputs, so none are checked. A null
            // selection likewise yields no error.
            if (mix.AllowMissingSensor || mix.SelectedSensors == null)
            {
                return [];
            }

            // ToArray runs the lookups once, so the length check and the joined identifier list
            // below see the same set.
            var missingSensors = mix.SelectedSensors.Where(s => allTemperatureSensorsRepository.Get(s) == null).ToArray();

            if (missingSensors.Length != 0)
            {
                // All missing identifiers go into one argument, so one Error still covers several
                // sensors. For example, missing sensors "a" and "b" give "a, b".
                var identifiers = string.Join(", ", missingSensors.Select(s => s.Identifier));
                return new Error[]{new(ErrorType.MissingSensorsMix, mix.NickName, identifiers) };
            }

            return [];
        }
        /// <summary>
        /// The fan curve validators pass the curve's Name rather than a NickName as the first error
        /// argument.
        /// </summary>
        public IReadOnlyCollection<Error> ValidateLinearFanCurve(ILinearFanCurveConfig linear, ISensorRepository<ISensorSource> allTemperatureSensorsRepository)
        {
            if (linear.SelectedTempSource != null && allTemperatureSensorsRepository.Get(linear.SelectedTempSource) == null)
            {
                return new Error[]{new(ErrorType.MissingSensorLinearFanCurve, linear.Name, linear.SelectedTempSource.Identifier) };
            }
            
            return [];
        }
        
        public IReadOnlyCollection<Error> ValidateGraphFanCurve(IGraphFanCurveConfig graph, ISensorRepository<ISensorSource> allTemperatureSensorsRepository)
        {
            if (graph.SelectedTempSource != null && allTemperatureSensorsRepository.Get(graph.SelectedTempSource) == null)
            {
                return new Error[]{new(ErrorType.MissingSensorGraphFanCurve, graph.Name, graph.SelectedTempSource.Identifier) };
            }
            
            return [];
        }
        
        public IReadOnlyCollection<Error> ValidateTriggerFanCurve(ITriggerFanCurveConfig trigger, ISensorRepository<ISensorSource> allTemperatureSensorsRepository)
        {
            if (trigger.SelectedTempSource != null && allTemperatureSensorsRepository.Get(trigger.SelectedTempSource) == null)
            {
                return new Error[]{new(ErrorType.MissingSensorTriggerFanCurve, trigger.Name, trigger.SelectedTempSource.Identifier) };
            }
            
            return [];
        }
        
        public IReadOnlyCollection<Error> ValidateAutoFanCurve(IAutoFanCurveConfig auto, ISensorRepository<ISensorSource> allTemperatureSensorsRepository)
        {
            if (auto.SelectedTempSource != null && allTemperatureSensorsRepository.Get(auto.SelectedTempSource) == null)
            {
                return new Error[]{new (ErrorType.MissingSensorAutoFanCurve, auto.Name, auto.SelectedTempSource.Identifier) };
            }
            
            return [];
        }
        
        /// <summary>
        /// This looks up the controls repository, since a sync curve follows another control rather
        /// than a temperature source.
        /// </summary>
        public IReadOnlyCollection<Error> ValidateSyncFanCurve(ISyncFanCurveConfig sync, ISensorRepository<ISensorSource> allControlsRepository)
        {
            if (sync.SelectedControl != null && allControlsRepository.Get(sync.SelectedControl) == null)
            {
                return new Error[]{new(ErrorType.MissingSensorSyncFanCurve, sync.Name, sync.SelectedControl.Identifier) };
            }
            
            return [];
        }
        
        public IReadOnlyCollection<Error> ValidateMixFanCurve(IMixFanCurveConfig mix, IFanCurveRepository<IFanCurveCommand> fanCurveRepository)
        {
            // A null SelectedFanCurves leaves missingFanCurves null, which the ?? 0 below turns
            // into no error.
            var missingFanCurves = mix.SelectedFanCurves?.Where(fc => fanCurveRepository.Get(fc) == null).ToArray();

            if ((missingFanCurves?.Length ?? 0) != 0)
            {
                // Only the mix curve's name is reported; the Error does not say which curves are
                // missing.
                return new Error[]{ new(ErrorType.MissingFanCurvesMixFanCurve, mix.Name) };
            }

            return [];
        }
        
        /// <summary>
        /// An empty or null path passes. File.Exists also returns false for an invalid or
        /// inaccessible path, so those cases are reported as missing too.
        /// </summary>
        public IEnumerable<Error> ValidateFileSensor(IFileSensorConfig file)
        {
            if (!string.IsNullOrEmpty(file.FileFullName) && !System.IO.File.Exists(file.FileFullName))
            {
                return new Error[]{ new(ErrorType.MissingFileSensor, file.FileFullName) };
            }

            return [];
        }
        
        /// <summary>
        /// Checking stops at the first failure, so a missing fan curve returns before the paired
        /// fan sensor is looked up.
        /// </summary>
        internal IEnumerable<Error> ValidateControl(IControlConfig control, IFanCurveRepository<IFanCurveCommand> fanCurveRepository, ISensorRepository<ISensorSource> fanSensorRepository)
        {
            if (control.SelectedFanCurve != null && fanCurveRepository.Get(control.SelectedFanCurve) == null)
            {
                return new Error[]{ new(ErrorType.MissingFanCurve, control.NickName, control.SelectedFanCurve.Name) };
            }

            if (control.PairedFanSensor != null && fanSensorRepository.Get(control.PairedFanSensor) == null)
            {
                // Here the argument order is the fan sensor identifier first, then the control
                // identifier. The other errors lead with the configuration's name.
                return new Error[]{ new(ErrorType.MissingFanSensor, control.PairedFanSensor.Identifier, control.Identifier) };
            }

            return [];
        }
    }
}
