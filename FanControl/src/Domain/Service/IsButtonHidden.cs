namespace FanControl.Domain.Service;

/// <summary>
/// The container's <see cref="IIsButtonHidden"/>.
/// </summary>
public class IsButtonHidden : IIsButtonHidden
{
}
