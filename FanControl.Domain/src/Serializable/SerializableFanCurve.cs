/*
 * Base for every serializable fan curve, holding only its Name; the copy constructor copies just
 * that name.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable;

public class SerializableFanCurve : IFanCurveId
{
    public SerializableFanCurve()
    {
    }

    public SerializableFanCurve(IFanCurveId id)
    {
        Name = id.Name;
    }

    public string Name { get; set; } = default!;
}
