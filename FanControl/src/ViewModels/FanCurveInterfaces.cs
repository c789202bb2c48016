using FanControl.Models;
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;
using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels;

/// <summary>
/// Represents a fan-curve type that can be created.
/// </summary>
public interface IFanCurveChoice<TContext>
{
    string Name { get; }

    /// <summary>
    /// Icon shown beside the name in the curve type picker.
    /// </summary>
    PackIconKind Icon { get; }

    /// <summary>
    /// Creates a fresh fan-curve view model of this type.
    /// </summary>
    IFanCurveViewModel CreateNew(TContext context);
}

/// <summary>
/// Provides access to the list of available fan-curve choices for a given
/// context and deserializes fan-curve ids.
/// </summary>
[System.Obsolete("Use IFanCurveViewModelFactory instead. This will be removed after migration is complete.")]
public interface IFanCurveProvider<TContext>
{
    /// <summary>
    /// The set of curve types a user may pick from when creating a curve in this context.
    /// </summary>
    IReadOnlyCollection<IFanCurveChoice<TContext>> AvailableFanCurves { get; }

    /// <summary>
    /// The parent model is passed through so each deserialized curve can be bound to its context;
    /// each id yields a result rather than an exception.
    /// </summary>
    IEnumerable<IResult<IFanCurveViewModel>> Deserialize(IEnumerable<IFanCurveId> fanCurves, TContext parentModel);
}
