using System;
using System.Runtime.CompilerServices;

namespace FanControl.Domain
{
    /// <summary>
    /// Provides logging functionality throughout the application
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Flags whether the app has stored exceptions
        /// </summary>
        bool HasLog { get; }

        /// <summary>
        /// Logs the message to the logger.
        /// </summary>
        /// <param name="message">The information to log.</param>
        /// <param name="showUser">Flags wether to show it in the menu.</param>
        void Log(string message, bool showUser = false);

        /// <summary>
        /// Logs the exception to the logger.
        /// </summary>
        /// <param name="exception">The exception to log.</param>
        /// <param name="context">used to show where the exception happened.</param>
        void Log(Exception exception, [CallerMemberName] string context = null);

        /// <summary>
        /// Opens the log file in notepad
        /// </summary>
        void OpenLog();
        /// <summary>
        /// Fires for every message logged.
        /// </summary>
        event Action<string> OnLog;
        /// <summary>
        /// Fires only for messages logged with showUser set.
        /// </summary>
        event Action<string> OnLogForUser;
    }
}
