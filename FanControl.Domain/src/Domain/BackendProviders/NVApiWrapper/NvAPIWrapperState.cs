/*
 * States of the NvAPI wrapper: closed, failed, or opened.
 */
namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    public enum NvAPIWrapperState
    {
        Closed,
        Failed,
        Opened
    }
}
