/*
 * Writes timestamped entries to a text log file and moves to numbered files once one grows past
 * 5,000,000 bytes. Each entry is raised through OnLog. Entries marked for the user go to
 * OnLogForUser handlers, or wait in a queue until a handler subscribes.
 */
namespace FanControl.Domain
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using FanControl.Domain.Utilities;

    public class Logger : ILogger
    {
        // ReSharper disable once InconsistentNaming
        private readonly string _logFileName;
        // ReSharper disable once InconsistentNaming
        private readonly Queue<string> _onLogForUserQueue = new Queue<string>();
        // ReSharper disable once InconsistentNaming
        private event Action<string> _onLogForUser;

        public Logger(string logFileName)
        {
            _logFileName = logFileName + ".txt";

            FileInfo logFile = new FileInfo(_logFileName);
            var fileIndex = 0;
            // Tries name_1.txt, name_2.txt and so on until a file is missing or small enough; with
            // log.txt and log_1.txt both full, fileIndex stops at 2 and log_2.txt is used.
            while (logFile.Exists && logFile.Length > 5000000)
            {
                _logFileName = logFileName + $"_{++fileIndex}" + ".txt";
                logFile = new FileInfo(_logFileName);
            }

            // No user handler can exist yet in the constructor, so this warning is queued until
            // one subscribes.
            if (fileIndex > 2)
            {
                Log($"Logs have grown to {fileIndex} files. Consider checking them out and deleting them.", true);
            }
        }

        public event Action<string> OnLog;

        public event Action<string> OnLogForUser
        {
            add
            {
                _onLogForUser += value;

                // Sends every queued message to all handlers attached at this point, emptying the
                // queue.
                while (_onLogForUserQueue.Count > 0)
                {
                    _onLogForUser?.Invoke(_onLogForUserQueue.Dequeue());
                }
            }

            remove
            {
                _onLogForUser -= value;
            }
        }

        public bool HasLog => File.Exists(_logFileName) && new FileInfo(_logFileName).Length > 0;

        public void Log(Exception exception)
        {
            Log(exception.ToString());

            if (exception.InnerException != null)
            {
                // Each inner exception in the chain is logged as its own entry.
                Log(exception.InnerException);
            }
        }

        public void Log(string message, bool showUser = false)
        {
            File.AppendAllText(_logFileName,
                $"{Environment.NewLine}{DateTime.Now}: {message}");

            OnLog?.Invoke(message);

            if (showUser)
            {
                if (_onLogForUser == null || _onLogForUser.GetInvocationList().Length == 0)
                {
                    _onLogForUserQueue.Enqueue(message);
                    return;
                }

                _onLogForUser?.Invoke(message);
            }
        }

        public void OpenLog()
        {
            if (HasLog)
            {
                ProcessUtilities.StartShellExecute(_logFileName);
            }
        }
    }
}
