/*
 * Maps a wanted fan RPM to a control command in the 0–100 range by linear interpolation between
 * measured (command, RPM) points, which the constructor validates and sorts by command.
 */
using System.Linq;

namespace FanControl.ViewModels.Utilities
{
    public class RPMMap
    {
        private int _minRPM;
        private int _maxRPM;
        private const float minCommand = 0;
        private const float maxCommand = 100;
        private readonly (float Command, int RPM)[] _ascendingCommandToRpm;

        public RPMMap((float, int)[] points)
        {
            if (points.Any(x => !ValidatePoint(x)))
            {
                throw new System.ArgumentException();
            }
            _ascendingCommandToRpm = points.OrderBy(x => x.Item1).ToArray();
            // An empty array passes validation but makes First throw.
            _minRPM = _ascendingCommandToRpm.First().RPM;
            _maxRPM = _ascendingCommandToRpm.Last().RPM;
        }

        private static bool ValidatePoint((float command, int rpm) point)
        {
            (float command, int rpm) = point;
            if (command < minCommand || command > maxCommand)
            {
                return false;
            }
            if (rpm < 0)
            {
                return false;
            }
            return true;
        }

        public float GetCommand(int wantedRPM)
        {
            // Requests outside the RPM range of the lowest and highest commands clamp to 0 or 100.
            if (wantedRPM < _minRPM)
            {
                return minCommand;
            }
            if (wantedRPM > _maxRPM)
            {
                return maxCommand;
            }
            (float Command, int RPM) previous = default;
            // Finds the first point faster than wantedRPM and interpolates from the point before
            // it; for points (0,0), (50,1000), (100,2000) and 1500 RPM it interpolates between the
            // last two, giving 75.
            foreach ((float command, int rpm) in _ascendingCommandToRpm)
            {
                if (rpm > wantedRPM)
                {
                    return Lerp(previous, (command, rpm), wantedRPM);
                }
                previous = (command, rpm);
            }
            // Reached when wantedRPM equals the top RPM with no faster point after it.
            return maxCommand;
        }

        private float Lerp((float Command, int RPM) p1, (float Command, int RPM) p2, int wantedRPM)
        {
            float diffCommand = p2.Command - p1.Command;
            double normal = (double)(wantedRPM - p1.RPM) / (p2.RPM - p1.RPM);
            return (float)(p1.Command + (diffCommand * normal));
        }
    }
}
