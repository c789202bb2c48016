/*
 * Appends lines tagged with a timestamp and version to a text file beside the executing assembly.
 * It raises OnLog for every message and OnLogForUser for those marked showUser. When the file
 * grows past the size limit, later writes move to the first numbered sibling file that is missing
 * or still under the limit. User-facing messages logged before anyone subscribes are queued and
 * replayed to the first subscriber.
 */
using FanControl.Domain.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace FanControl.Domain
{
    public class FileLogger : ILogger
    {
        private const long MAX_LOG_FILE_SIZE = 5000000;// 5 MB
        /// <summary>
        /// Directory of the executing assembly; every log file is placed there.
        /// </summary>
        private readonly static string ROOT = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

        private readonly string _baseLogFileName;

        private string _logFileName;

        private event Action<string> _onLogForUser;

        public bool HasLog => File.Exists(_logFileName) && new FileInfo(_logFileName).Length > 0;

        private readonly object _lock = new object();

        private readonly int _version = Assembly.GetExecutingAssembly().GetName().Version.Major;
        private readonly Queue<string> _onLogForUserQueue = new Queue<string>();

        public FileLogger(string logFileName)
        {
            _baseLogFileName = logFileName;
            // The base name gets ".txt" in ROOT. The size check may switch at once to a numbered
            // file if this one is already over the limit.
            _logFileName = Path.Combine(ROOT, _baseLogFileName + ".txt");
            UpdateLogFileIfTooLarge();
        }

        /// <summary>
        /// context defaults to the calling member's name through CallerMemberName.
        /// </summary>
        public void Log(Exception exception, [CallerMemberName] string context = null)
        {
            if (String.IsNullOrEmpty(context))
                Log($"{exception.ToString()}");
            else
                Log($"{context} - {exception.ToString()}");
        }

        public void Log(string message, bool showUser = false)
        {
            Action<string> OnLog_local;
            Action<string> OnLogForUser_local = null;

            lock (_lock)
            {
                // Each entry starts on a new line, prefixed with the assembly's major version and
                // the local time.
                File.AppendAllText(_logFileName, $"{Environment.NewLine}[V{_version}] {DateTime.Now}: {message}");
                UpdateLogFileIfTooLarge();

                // Handlers are captured under the lock but invoked after it is released, so slow
                // handlers do not block other writers.
                OnLog_local = OnLog;
                if (showUser)
                {
                    // With no subscriber, the message is queued for replay when one attaches.
                    if (_onLogForUser == null || _onLogForUser.GetInvocationList().Length == 0)
                    {
                        _onLogForUserQueue.Enqueue(message);
                    }
                    else
                    {
                        OnLogForUser_local = _onLogForUser;
                    }
                }
            }
            OnLog_local?.Invoke(message);
            OnLogForUser_local?.Invoke(message);
        }

        private void UpdateLogFileIfTooLarge()
        {
            var logFile = new FileInfo(_logFileName);
            if (!logFile.Exists || logFile.Length <= MAX_LOG_FILE_SIZE)
                return;

            var version = 0;
            var newName = default(string);
            var newLog = default(FileInfo);
            do
            {
                // Example: "name.txt" and "name_1.txt" are over the limit and "name_2.txt" is
                // missing, so logging continues in "name_2.txt". Numbering restarts from 1 on
                // every check.
                newName = Path.Combine(ROOT, _baseLogFileName + $"_{++version}.txt");
                newLog = new FileInfo(newName);
            }
            while (newLog.Exists && newLog.Length > MAX_LOG_FILE_SIZE);

            _logFileName = newName;
        }

        public void OpenLog()
        {
            // Does nothing when the current file is missing or empty.
            if (!HasLog)
                return;

            ProcessUtilities.StartShellExecute(_logFileName, "", null).Dispose();
        }

        public event Action<string> OnLog;

        public event Action<string> OnLogForUser
        {
            add
            {
                lock (_lock)
                {
                    // Queued messages are delivered under the lock in arrival order. The queue
                    // only fills while there are no subscribers, so they reach the newly added
                    // handler.
                    _onLogForUser += value;
                    while (_onLogForUserQueue.Count > 0)
                        _onLogForUser?.Invoke(_onLogForUserQueue.Dequeue());
                }
            }
            remove
            {
                lock (_lock)
                {
                    _onLogForUser -= value;
                }
            }
        }
    }
}
