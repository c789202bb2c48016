using System.Threading.Tasks;

namespace FanControl.Domain;

/// <summary>
/// Looks for a newer release and tells the user about it.
/// </summary>
public interface IUpdaterService
{
    Task CheckForUpdateAsync();
}
