/*
 * Wraps fan curve logic built from a config, forwarding update ticks and command reads to it and
 * rebuilding it from the factory whenever the config is replaced.
 */
using System;
using FanControl.Domain;
using FanControl.Domain.FanCurves;
using FanControl.Models;
using FanControl.Serializable;

namespace FanControl.ViewModels;

public partial class FanCurve<TConfig, TLogic> : IUpdate, IDisposable
    where TConfig : IFanCurveConfig
    where TLogic : BaseFanCurve
{
    private readonly Func<TConfig, TLogic> _factory;
    private readonly IApplicationClock _clock;

    private TLogic _logic;

    public float CurrentCommand => _logic.GetCommand();

    public TConfig Config { get; private set; }

    public void Update()
    {
        _logic.Update();
    }

    private void UpdateConfig(TConfig config)
    {
        Config = config;
        // Config is set first, and from here Update and CurrentCommand use the logic built for the
        // new config.
        _logic = _factory(config);
    }
}
