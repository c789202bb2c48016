/*
 * Read-only sensor whose value may be null, plus an Update hook for sources that are polled.
 */
namespace FanControl.Models;

public interface ISensor
{
    string Identifier { get; }
    float? Value { get; }
    string Name { get; }
    string Origin { get; }
}

interface IUpdate
{
    void Update();
}
