/*
 * Reads a number from a text file as a sensor value, re-reading only when the file's last write
 * time changes. The contents are parsed with the invariant culture first, then with
 * Convert.ToSingle. Any exception is logged, and the next 30 Update calls return without touching
 * the file, leaving Value unchanged.
 */
using FanControl.Domain;
using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace FanControl.Models
{
    public class FileSensor : ISensor
    {
        private readonly FileInfo _fileInfo;
        private readonly ILogger _logger;
        private int _skipCount = 0;
        /// <summary>
        /// MinValue differs from any real timestamp, so the first Update always reads the file.
        /// </summary>
        private DateTime _lastWriteTime = DateTime.MinValue;

        public FileSensor(string path, ILogger logger)
        {
            _logger = logger;
            _fileInfo = new FileInfo(path);
            Identifier = "FileSensor/" + path;
        }

        public string Identifier { get; }

        public float? Value { get; private set; }

        /// <summary>
        /// Cuts at the first dot, so "cpu.temp.txt" gives "cpu".
        /// </summary>
        public string Name => _fileInfo.Name.IndexOf('.') >= 0 ? _fileInfo.Name.Substring(0, _fileInfo.Name.IndexOf('.')) : _fileInfo.Name;

        public string Origin => "File";

        public void Update()
        {
            try
            {
                if (_skipCount > 0)
                {
                    _skipCount -= 1;
                    return;
                }

                _fileInfo.Refresh();
                if (_lastWriteTime != _fileInfo.LastWriteTimeUtc)
                {
                    _lastWriteTime = _fileInfo.LastWriteTimeUtc;
                    var text = File.ReadAllText(_fileInfo.FullName);
                    Value = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : Convert.ToSingle(text);
                }
            }
            catch (Exception e)
            {
                _logger.Log(e);
                _skipCount = 30;
            }
        }
    }
}
