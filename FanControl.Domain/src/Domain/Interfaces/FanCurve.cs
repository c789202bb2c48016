/*
 * Describes a fan curve whose configuration is read-only and covariant, with an event for config
 * changes, and which SerializeConfig turns into an IFanCurveConfig form.
 */
using System;
using FanControl.Models;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.Domain;
using Newtonsoft.Json;

namespace FanControl.Domain.Interfaces
{
    public interface IReadOnlyConfigurableFanCurve<out TConfig> : IFanCurveCommand, IFanCurveId, IReadOnlyConfigurable<TConfig>, IUpdate
        where TConfig : IFanCurveConfig
    {
        IFanCurveConfig SerializeConfig();
    }

    public interface IReadOnlyConfigurable<out TConfig>
    {
        TConfig Config { get; }
        event Action ConfigChanged;
    }
}
