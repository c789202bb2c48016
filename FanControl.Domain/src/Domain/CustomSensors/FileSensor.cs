/*
 * Temperature sensor read from a text file. Setting the config resolves the path, creates an empty
 * file if none exists, and resets the remembered write time so the next update rereads the file.
 * Each update refreshes the file metadata and parses the contents only when the UTC last-write
 * time has changed; otherwise it keeps the previous value. On a failure it logs the exception and
 * sets a skip counter, so the next 30 updates return the previous value without touching the file.
 */
using System;
using System.Globalization;
using System.IO;
using FanControl.Domain.Engine;
using FanControl.Models;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.CustomSensors
{
    public class FileSensor : ConfigurableBaseCustomSensor<IFileSensorConfig>, IUpdate
    {
        private readonly ILogger _logger;

        private int _skipCount;

        private DateTime _lastWriteTime = DateTime.MinValue;

        public FileSensor(IFileSensorConfig fileSensorConfig, ILogger logger) : base(fileSensorConfig)
        {
            _logger = logger;

            // The base constructor does not call OnUpdateConfig, so this call sets File and takes
            // the first reading, after _logger is assigned.
            OnUpdateConfig(fileSensorConfig);
        }

        protected override void OnUpdateConfig(IFileSensorConfig config)
        {
            if (!string.IsNullOrEmpty(config.FileFullName))
            {
                File = new FileInfo(config.FileFullName);

                if (!File.Exists)
                {
                    System.IO.File.WriteAllText(File.FullName, string.Empty);
                    File.Refresh();
                }
            } else
            {
                File = null;
            }

            // MinValue differs from any real write time, so the next update always reads the newly
            // configured file.
            _lastWriteTime = DateTime.MinValue;

            base.OnUpdateConfig(config);
        }

        protected override CustomSensorType CustomSensorType => CustomSensorType.File;

        public override BackendSensorType Type => BackendSensorType.Temperature;

        public FileInfo File { get; private set; }

        public override float? UpdateValue(float? previousValue)
        {
            try
            {
                if (_skipCount > 0)
                {
                    _skipCount--;
                    return previousValue;
                }

                if (File == null)
                    return previousValue;

                // FileInfo caches its attributes, so without Refresh the write time would never
                // appear to change.
                File.Refresh();
                DateTime lastWriteTimeUtc = File.LastWriteTimeUtc;

                if (_lastWriteTime != lastWriteTimeUtc)
                {
                    string text = System.IO.File.ReadAllText(File.FullName);
                    // Invariant culture is tried first, so "45.5" parses in any locale, and the
                    // current culture is the fallback, for example "45,5" under a comma-decimal
                    // culture. Unparsable or empty text yields null rather than the previous
                    // value. The write time is stored anyway, so the same bad content is not
                    // reread until the file changes again.
                    float? result = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) || float.TryParse(text, out value) ? value : default(float?);
                    _lastWriteTime = lastWriteTimeUtc;

                    return result;
                }
            }
            catch (Exception exception)
            {
                _logger.Log(exception, nameof(UpdateValue));
                // Any exception from refresh, read or parse makes the next 30 calls return
                // previousValue immediately.
                _skipCount = 30;
            }

            return previousValue;
        }
    }
}
