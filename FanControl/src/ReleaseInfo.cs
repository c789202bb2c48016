/*
 * Holds a fixed timestamp that other code can read as the last update time.
 */
using System;

namespace FanControl;

internal static class ReleaseInfo
{
    public static readonly DateTime LastUpdateTime = new(2026, 12, 7);
}
