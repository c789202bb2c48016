/*
 * The fan curve kinds the engine can create.
 */
namespace FanControl.Domain.Engine
{
    public enum FanCurveType
    {
        Linear,
        Graph,
        Trigger,
        Mix,
        Auto,
        Flat,
        Sync
    }
}
