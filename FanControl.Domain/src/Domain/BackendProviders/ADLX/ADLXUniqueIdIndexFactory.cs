/*
 * Gives each GPU a 0-based index by sorting on UniqueId. Only indexes above 0 add a suffix to the
 * formatted name: index 0 gives "Name", and index 1 gives "Name (1)".
 */
using System.Collections.Generic;
using System.Linq;
using ADLXWrapper;

namespace FanControl.Domain.BackendProviders.ADLX
{
    public static class ADLXUniqueIdIndexFactory
    {
        public static IEnumerable<(GPU, int)> GetIndexes(IEnumerable<GPU> gpus)
        {
            return gpus.OrderBy(x=> x.UniqueId).Select((x, i) => (x,i)).ToArray();
        }

        public static string GetFormattedNameWithIndex(this (GPU, int) gpuWithIndex)
        {
            string index = gpuWithIndex.Item2 > 0 ? $" ({gpuWithIndex.Item2})" : string.Empty;
            return $"{gpuWithIndex.Item1.Name}{index}";
        }
    }
}
