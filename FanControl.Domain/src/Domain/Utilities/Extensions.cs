/*
 * Provides extension helpers for numeric clamping, sensor and fan-curve equivalence, and clock
 * subscription. Others turn initialization results and exception chains into messages, or decide
 * whether hardware access must be retried. Sensor equivalence routes GPU and NVApi identifiers
 * through alias-aware comparisons before falling back to exact string equality.
 * TryGetRetryTaskIfRequired combines SensorValidation with IComputerAccessLayer.TryRefresh to
 * produce a deferred retry and a reason for it.
 */
using FanControl.Domain.Interfaces;
using FanControl.Models;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.Domain.Utilities
{
    public static class Extensions
    {
        public static float ToSingle(this double value)
        {
            return Convert.ToSingle(value);
        }

        /// <summary>
        /// Comparisons with null are false, so a null value passes through unchanged; NaN does too,
        /// because both comparisons are false.
        /// </summary>
        public static float? Clamp(this float? value, float min, float max)
        {
            return value < min
                ? min
                : value > max
                    ? max
                    : value;
        }

        public static float Clamp(this float value, float min, float max)
        {
            return value < min
                ? min
                : value > max
                    ? max
                    : value;
        }

        public static int Clamp(this int value, int min, int max)
        {
            return value < min
                ? min
                : value > max
                    ? max
                    : value;
        }

        public static double Clamp(this double value, double min, double max)
        {
            return value < min
                ? min
                : value > max
                    ? max
                    : value;
        }

        /// <summary>
        /// The float is widened to double for the comparisons, and the chosen value is narrowed
        /// back; for example, 120f with bounds 0 and 100 gives 100f.
        /// </summary>
        public static float Clamp(this float value, double min, double max)
        {
            return Convert.ToSingle(value < min
                ? min
                : value > max
                    ? max
                    : value);
        }

        /// <summary>
        /// Both identifiers must be non-null, so two null identifiers are not equivalent. The GPU
        /// rule is tried before the NVApi rule, which means an NVApi identifier containing "gpu" is
        /// compared by the GPU rule.
        /// </summary>
        public static bool IsEquivalentTo(this ISensorId self, ISensorId other)
        {
            if (self == null || other == null)
                return false;
            if (self.Identifier != null && other.Identifier != null)
            {
                if (AreGPUSensors(self, other))
                    return CompareGPUSensors(self, other);
                else if(AreNVAPI(self, other))
                    return CompareNVAPI(self, other);
                return self.Identifier == other.Identifier;
            }

            return false;
        }

        private static bool CompareNVAPI(ISensorId self, ISensorId other)
        {
            // True when the second '/'-separated segment has '-' as its second character.
            bool isNewFormat(string[] splitted) 
                => splitted.ElementAtOrDefault(1)[1] == '-';
            if (self.Identifier == other.Identifier) return true;
            var split1 = self.Identifier.Split('/');
            var split2 = other.Identifier.Split('/');
            // Because ^ binds tighter than &&, this is true only when exactly one identifier is in
            // the dashed form and segments 2 and 3 match. For example, "NVApi/a-b/fan/0" and
            // "NVApi/ab/fan/0" are equivalent.
            return isNewFormat(split1) ^
                isNewFormat(split2) &&
                split1.ElementAtOrDefault(2) == split2.ElementAtOrDefault(2) &&
                split1.ElementAtOrDefault(3) == split2.ElementAtOrDefault(3);
        }

        private static bool AreNVAPI(ISensorId self, ISensorId other)
        {
            return self.Identifier.StartsWith("NVApi") && other.Identifier.StartsWith("NVApi");
        }

        public static bool IsEquivalentTo(this IFanCurveId self, IFanCurveId otherFanCurve)
        {
            if (self == null || otherFanCurve == null)
                return false;

            // Fan curves match on Name alone, and object.Equals treats two null names as equal.
            return object.Equals(self.Name, otherFanCurve.Name);
        }

        /// <summary>
        /// On failure with an exception, returns the exception chain followed by one line per
        /// failed provider, if any. Otherwise it returns only the provider lines, or the fixed text
        /// "Initialization failed." when no provider failed.
        /// </summary>
        public static string GetMessage(this IResult<InitializationResult> result)
        {
            if (!result.IsSuccess && result.Exception != null)
            {
                var nice = GetNicelyFormmatedMessages(result.Exception);

                if (result.Content?.FailedProviders.Count > 0)
                {
                    return nice + Environment.NewLine + string.Join(Environment.NewLine, result.Content.FailedProviders.Select(fp => $"{fp} could not initialize or has no sensors."));
                }
                return nice;
            }
            else if (result.Content != null && result.Content.FailedProviders.Count > 0)
            {
                return string.Join(Environment.NewLine, result.Content.FailedProviders.Select(fp => $"{fp} could not initialize or has no sensors."));
            }
            return "Initialization failed.";
        }

        /// <summary>
        /// Returns one message per line, outermost exception first, following InnerException to the
        /// end of the chain.
        /// </summary>
        public static string GetNicelyFormmatedMessages(this Exception exception)
        {
            var currentException = exception;
            var builder = new StringBuilder();
            builder.Append(currentException.Message);

            while (currentException.InnerException != null)
            {
                currentException = currentException.InnerException;

                builder.AppendLine();
                builder.Append(currentException.Message);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Passes the Update method group. Unsubscribe builds an equal delegate for the same
        /// instance, so the two calls match.
        /// </summary>
        public static void Subscribe(this IApplicationClock applicationClock, IUpdate update)
        {
            applicationClock.Subscribe(update.Update);
        }

        public static void Unsubscribe(this IApplicationClock applicationClock, IUpdate update)
        {
            applicationClock.Unsubscribe(update.Update);
        }

        /// <summary>
        /// A null source, a null value, or a value of -999 or below counts as invalid.
        /// </summary>
        public static bool IsValid(this ISensorSource sensorSource)
        {
            if (sensorSource != null && sensorSource.Value != null && sensorSource.Value > -999)
                return true;
            return false;
        }

        /// <summary>
        /// The default retry just returns initialResult. The checks run in order: missing expected
        /// sensors (skipped when none are expected), then a failed result, then failed providers.
        /// Content is read only after success has been confirmed, and the first match returns true
        /// with its reason.
        /// </summary>
        public static bool TryGetRetryTaskIfRequired(this IComputerAccessLayer computerAccessLayer, IReadOnlyCollection<ISensorId> expectedIds, IResult<InitializationResult> initialResult, out (Func<CancellationToken, Task<IResult<InitializationResult>>> retryTask, string reason) retry)
        {
            retry = (_ => Task.FromResult(initialResult), "");
            var validation = new SensorValidation(expectedIds);
            if (expectedIds.Count > 0 && !validation.ValidateSensors(computerAccessLayer, out string reason))
            {
                // Missing sensors call TryRefresh with 6 and a five-second span, while the other
                // two cases use 4 and no delay. The same validation object is passed to the retry.
                retry = (token => computerAccessLayer.TryRefresh(6, TimeSpan.FromSeconds(5), token, validation), reason);
                return true;
            }
            else if (!initialResult.IsSuccess)
            {
                retry = (token => computerAccessLayer.TryRefresh(4, TimeSpan.Zero, token, validation), "There was an unexpected exception.");
                return true;
            }
            else if (initialResult.Content.FailedProviders.Any())
            {
                retry = (token => computerAccessLayer.TryRefresh(4, TimeSpan.Zero, token, validation), $"The following sensor provider(s) failed: {string.Join(", ", initialResult.Content.FailedProviders)}...");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only faults are reported, as the AggregateException in t.Exception; a cancelled task has
        /// no exception and is ignored. Passing true requires a current synchronization context,
        /// otherwise FromCurrentSynchronizationContext throws.
        /// </summary>
        public static void SafeFireAndForget(this Task task, Action<Exception> onException, bool continueOnCapturedContext = false)
        {
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                    onException?.Invoke(t.Exception);
            },
            continueOnCapturedContext ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);
        }

        /// <summary>
        /// Builds a new config from the current one and the new identifier through cloneAndSet,
        /// then applies it with UpdateConfig.
        /// </summary>
        public static void HandleConfigIdentifierChange<TConfig, TId>(this IConfigurable<TConfig> configurable, TId newId, Func<TConfig, TId, TConfig> cloneAndSet)
        {
            configurable.UpdateConfig(cloneAndSet.Invoke(configurable.Config, newId));
        }

        /// <summary>
        /// Case-sensitive substring test on both identifiers.
        /// </summary>
        private static bool AreGPUSensors(ISensorId self, ISensorId other)
        {
            return self.Identifier.Contains("gpu") && other.Identifier.Contains("gpu");
        }

        private static bool CompareGPUSensors(ISensorId self, ISensorId other)
        {
            // When either identifier uses the "/gpu/" form, vendor segments are folded to "gpu"
            // first, so "/gpu-nvidia/0/temperature/0" equals "/gpu/0/temperature/0". Otherwise the
            // identifiers must be exactly equal.
            if (self.Identifier.Contains("/gpu/") || other.Identifier.Contains("/gpu/"))
                return object.Equals(
                    ParseGPUIdentifier(self.Identifier),
                    ParseGPUIdentifier(other.Identifier));
            else
                return object.Equals(
                    self.Identifier,
                    other.Identifier);
        }

        private static string ParseGPUIdentifier(string gpuIdentifier)
        {
            return gpuIdentifier.Replace("gpu-nvidia", "gpu").Replace("gpu-amd", "gpu");
        }
    }
}
