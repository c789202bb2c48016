using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

/// <summary>
/// A control is known by its sensor identifier.
/// </summary>
public interface IControlId : ISensorId
{
}
