/*
 * Checks that every sensor identifier expected at construction is present in a computer access
 * layer, and produces a message listing any that are missing.
 */
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain
{
    public class SensorValidation : ISensorValidation
    {
        private readonly IReadOnlyCollection<string> _expectedSensors;

        public SensorValidation(IReadOnlyCollection<ISensorId> expectedSensors)
        {
            // Identifiers are copied into a new array here, so later changes to the given
            // collection are not seen.
            _expectedSensors = expectedSensors.Select(x => x.Identifier).ToArray();
        }

        public bool ValidateSensors(IComputerAccessLayer computerAccessLayer, out string failReason)
        {
            // Matching uses exact, case-sensitive string equality rather than IsEquivalentTo, so
            // GPU or NVApi aliases count as missing.
            var sensorSet = computerAccessLayer.AllSensors.Select(x => x.Identifier).ToHashSet();
            // A set, so an identifier expected twice is listed only once.
            var notFound = new HashSet<string>();
            foreach (var expectedSensor in _expectedSensors)
            {
                if (!sensorSet.Contains(expectedSensor))
                    notFound.Add(expectedSensor);
            }

            if (notFound.Count > 0)
            {
                failReason = "The following sensors are missing:" + System.Environment.NewLine + string.Join(System.Environment.NewLine, notFound);
                return false;
            }
            failReason = null;
            return true;
        }
    }
}
