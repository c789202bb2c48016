/*
 * Checks that the hardware layer reports at least an expected number of sensors. It passes without
 * querying when the expectation is null or zero.
 */
using FanControl.Domain.Utilities;

namespace FanControl.Domain
{
    public class SensorCountCheck
        : ISensorValidation
    {
        private readonly int? _expectedNumberOfSensors;

        public SensorCountCheck(int? expectedSensorCount)
        {
            _expectedNumberOfSensors = expectedSensorCount;
        }

        public bool ValidateSensors(IComputerAccessLayer computerAccessLayer)
        {
            if (_expectedNumberOfSensors is null)
            {
                return true;
            }

            // Zero means no requirement, so the count is not queried. For example, an expected 12
            // with 10 reported fails, and 12 or more passes.
            if (_expectedNumberOfSensors != 0)
            {
                var count = computerAccessLayer.GetSensorCount();
                return count >= _expectedNumberOfSensors;
            }

            return true;
        }
    }
}
