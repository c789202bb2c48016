using System;

namespace FanControl
{
    /// <summary>
    /// Holds build metadata as static values; nothing here is computed at run time.
    /// </summary>
    internal static class ReleaseInfo
    {
        /// <summary>
        /// The date when this build was last updated.
        /// </summary>
        public static readonly DateTime LastUpdateTime = new(2026, 11, 1);
    }
}
