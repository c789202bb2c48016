/*
 * A named sensor provider with Open, Update and Close that raises RefreshRequested.
 */
using System;

namespace FanControl.Domain
{
    public interface IBackendProvider : ISensorProvider
    {
        string Name { get; }

        bool Open();
        void Update();
        void Close();

        event EventHandler RefreshRequested;
    }
}
