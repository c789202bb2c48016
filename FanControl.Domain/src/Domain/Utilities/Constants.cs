/*
 * Shared tolerances and command limits. Commands run from MINIMUM_COMMAND 0 up to 100 as a percent
 * or 10000 as RPM. In Trend, Unknown sits far outside the -1 to 1 range of the other values.
 */
namespace FanControl.Domain.Utilities
{
    public static class Constants
    {
        public const float BYTE_PERCENT_ROUNDING_ERROR = 0.3921569f;
        public const float FLOAT_INT_ROUNDING_ERROR = 0.5f;
        public const float CONTROL_COMMAND_TO_SENSOR_VALUE_TOLERANCE = 1f;
        public const float CALIBRATION_CHECK_TOLERANCE = 0.25f;
        public const int MINIMUM_COMMAND = 0;
        public const int MAXIMUM_COMMAND_PERCENT = 100;
        public const int MAXIMUM_COMMAND_RPM = 10000;
    }

    public enum Trend
    {
        Unknown = -999,
        Down = -1,
        Neutral = 0,
        Up = 1
    }
}
