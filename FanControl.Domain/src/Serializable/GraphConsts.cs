/*
 * Default graph bounds: temperature 20 to 120, and a maximum of 100 percent or 2000 RPM.
 */
namespace FanControl.Serializable
{
    public static class GraphConsts
    {
        public const int DEFAULT_MINIMUM_TEMPERATURE = 20;
        public const int DEFAULT_MAXIMUM_TEMPERATURE = 120;
        public const int DEFAULT_MAXIMUM_PERCENT = 100;
        public const int DEFAULT_MAXIMUM_RPM = 2000;
    }
}
