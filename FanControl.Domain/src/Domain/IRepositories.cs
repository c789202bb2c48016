using System;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain
{
    /// <summary>
    /// Resolves sensor identifiers to live sensors. Covariant, so a repository of a derived sensor
    /// type can stand where a repository of plain sources is expected.
    /// </summary>
    public interface ISensorRepository<out TSensor> : IRepository<TSensor, ISensorId>, IDisposable
    {
    }

    /// <summary>
    /// Resolves fan curve identifiers (names) to live curves.
    /// </summary>
    public interface IFanCurveRepository<out TFanCurve> : IRepository<TFanCurve, IFanCurveId>, IDisposable
    {
    }
}
