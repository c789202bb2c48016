/*
 * Exposes a config and signals when it changes.
 */
using System;

namespace FanControl.Domain.Interfaces
{
    public interface IConfigured<out TConfig>
    {
        TConfig Config { get; }
        event Action ConfigChanged;
    }
}
