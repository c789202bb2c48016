/*
 * Up and down response times: both are 1 by default, one constructor sets them to the same value
 * and another sets each separately; the hysteresis config builds on this class.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable;

public class SerializableResponseTimeConfig : IResponseTimeConfig
{
    public SerializableResponseTimeConfig()
    {
        ResponseTimeUp = 1;
        ResponseTimeDown = 1;
    }

    public SerializableResponseTimeConfig(int responseTime)
    {
        ResponseTimeUp = responseTime;
        ResponseTimeDown = responseTime;
    }

    public SerializableResponseTimeConfig(int responseTimeUp, int responseTimeDown)
    {
        ResponseTimeUp = responseTimeUp;
        ResponseTimeDown = responseTimeDown;
    }

    public int ResponseTimeUp { get; set; }

    public int ResponseTimeDown { get; set; }
}
