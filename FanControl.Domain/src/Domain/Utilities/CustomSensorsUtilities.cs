/*
 * Builds identifiers for custom sensors from a type prefix, a slash and the nickname.
 */
using System;
using static FanControl.Domain.Engine.CustomSensorType;

namespace FanControl.Domain.Utilities
{
    internal static class CustomSensorsUtilities
    {
        /// <summary>
        /// For example, TimeAverage with "CPU avg" gives "Time/CPU avg".
        /// </summary>
        public static string GetIdentifier(Engine.CustomSensorType type, string nickName)
        {
            return GetStringForType(type) + "/" + nickName;
        }

        public static string GetStringForType(Engine.CustomSensorType type)
        {
            switch (type)
            {
                case Mix:
                    return "Mix";
                case TimeAverage:
                    return "Time";
                case File:
                    return "File";
                case Offset:
                    return "Offset";
                // Any other enum value throws NotImplementedException with its name, so a new
                // custom sensor type needs a case here.
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }
    }
}
