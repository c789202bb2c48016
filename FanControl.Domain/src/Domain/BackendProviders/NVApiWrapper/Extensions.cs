/*
 * Builds a GPU's display name from its full name plus a bracketed index, skipped for index 0;
 * index 2 gives "Name (2)".
 */
using NvAPIWrapper.GPU;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    public static class Extensions
    {
        public static string GetFormattedNameWithIndex(this PhysicalGPU gpu, int index)
        {
            string indexString = index > 0 ? $" ({index})" : string.Empty;
            return $"{gpu.FullName}{indexString}";
        }
    }
}
