using System;

namespace FanControl.Domain
{
    /// <summary>
    /// A shared tick source whose Enabled state is kept on while any Hold handle is undisposed.
    /// </summary>
    public interface IApplicationClock
    {
        /// <summary>
        /// Flags whether the event is enabled.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Fires when the enabled property changes.
        /// </summary>
        event Action EnabledChanged;

        /// <summary>
        /// Prevents the event from draining to 0, it will remain enabled until all instances are disposed
        /// </summary>
        /// <returns></returns>
        IDisposable Hold();

        /// <summary>
        /// Subscribes to the application clock.
        /// </summary>
        /// <param name="action">serves as the event handler.</param>
        void Subscribe(Action action);

        /// <summary>
        /// Unsubscribes to the application clock.
        /// </summary>
        /// <param name="action">serves as the event handler.</param>
        void Unsubscribe(Action action);
    }
}
