/*
 * Extension check on an NVIDIA API exception: it returns true only when the status equals one
 * fixed code, and false for any other status.
 */
using NvAPIWrapper.Native.Exceptions;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    internal static class Helpers
    {
        private const int IgnoredStatusCode = -220;

        public static bool HandleException(this NVIDIAApiException exception)
        {
            // The status is cast to int so it can be compared with the raw constant.
            if ((int)exception.Status == IgnoredStatusCode)
            {
                return true;
            }

            return false;
        }
    }
}
