using System;
using System.Diagnostics;

namespace FanControl.Domain.Utilities
{
    public static class ProcessUtilities
    {
        /// <summary>
        /// Opens a file or program through the shell, as a double click would; the returned
        /// handle is the started process.
        /// </summary>
        public static IDisposable StartShellExecute(string fileName, string arguments = "", string? workingDirectory = null)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = true,
                WorkingDirectory = workingDirectory ?? string.Empty,
            };
            return (IDisposable?)Process.Start(startInfo) ?? new Disposable(() => { });
        }
    }
}
