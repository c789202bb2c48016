/*
 * Placeholder sensor view model for an identifier that no longer matches a live sensor: it reports
 * no value, an unsupported type and origin "-", and reuses one composed name for every display
 * field.
 */
using FanControl.MVVM;
using FanControl.Domain;
using System;
using MaterialDesignThemes.Wpf;
using FanControl.Serializable.Interfaces;
using FanControl.Resources;

namespace FanControl.ViewModels;

/// <summary>
/// Representing a sensor that is referenced by a custom sensor but no longer exists
/// </summary>
internal class MissingSensor : ViewModel, ISensorSourceViewModel
{
    public MissingSensor(IDispatcher dispatcher, ISensorId sensorId) : base(dispatcher)
    {
        Identifier = sensorId.Identifier;
    }

    public BackendSensorType Type => BackendSensorType.Unsupported;

    public string DisplayName => Name;

    public float? Value => null;

    public string Origin { get; } = "-";

    /// <summary>
    /// Localized missing-sensor text followed by the stored identifier.
    /// </summary>
    public string Name => $"{CustomSensors.MissingSensor} {Identifier}";

    public string NickName => Name;

    public bool IsHidden => false;

    public string Identifier { get; set; }
}
