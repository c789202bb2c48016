using System.Collections.Generic;

using FanControl.Domain.Utilities;
using FanControl.Serializable.Interfaces;

namespace FanControl.MVVM;

/// <summary>
/// Compares domain objects by the kind of id <typeparamref name="TId"/> names: a fan curve id by its name, a sensor
/// or control id by its identifier (with the domain's equivalence rules). Otherwise the objects' own equality.
/// </summary>
public class DomainObjectComparerById<TDomain, TId> : IEqualityComparer<TDomain>
{
    public bool Equals(TDomain x, TDomain y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (typeof(IFanCurveId).IsAssignableFrom(typeof(TId)) && x is IFanCurveId fanCurveX && y is IFanCurveId fanCurveY)
            return fanCurveX.IsEquivalentTo(fanCurveY);

        if (typeof(ISensorId).IsAssignableFrom(typeof(TId)) && x is ISensorId sensorX && y is ISensorId sensorY)
            return sensorX.IsEquivalentTo(sensorY);

        return EqualityComparer<TDomain>.Default.Equals(x, y);
    }

    public int GetHashCode(TDomain obj)
    {
        // Equivalent sensor identifiers may differ in text (GPU and NVApi forms), so ids give no hash; all objects
        // share one bucket and Equals decides.
        return 0;
    }
}
