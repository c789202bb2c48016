using System;
using FanControl.Domain;
using FanControl.Domain.Interfaces;

namespace FanControl.MVVM
{
    /// <summary>
    /// Keeps a card and its domain object's config in step. Read fills the card from a config while Push does
    /// nothing; Push hands the card's config to the domain object. A config the domain sets from elsewhere is read
    /// back on the UI thread, the one the card pushed itself is not. Dispose drops the subscription.
    /// </summary>
    public sealed class ConfigSync<TConfig> : IDisposable
    {
        private readonly IConfigurable<TConfig> _configurable;
        private readonly IDispatcher _dispatcher;
        private readonly Action<TConfig> _updateFromConfig;
        private readonly Func<TConfig> _serializeConfig;
        private bool _pushing;

        public ConfigSync(IConfigurable<TConfig> configurable, IDispatcher dispatcher, Action<TConfig> updateFromConfig, Func<TConfig> serializeConfig)
        {
            _configurable = configurable;
            _dispatcher = dispatcher;
            _updateFromConfig = updateFromConfig;
            _serializeConfig = serializeConfig;
            _configurable.ConfigChanged += Configurable_ConfigChanged;
        }

        /// <summary>
        /// True while the card's fields are read from a config: its setters then push nothing back.
        /// </summary>
        public bool IsReading { get; private set; }

        public void Read(Action read)
        {
            IsReading = true;
            try
            {
                read();
            }
            finally
            {
                IsReading = false;
            }
        }

        public void Push()
        {
            if (IsReading)
                return;

            _pushing = true;
            try
            {
                _configurable.UpdateConfig(_serializeConfig());
            }
            finally
            {
                _pushing = false;
            }
        }

        private void Configurable_ConfigChanged()
        {
            if (_pushing)
                return;

            _dispatcher.Invoke(() => _updateFromConfig(_configurable.Config));
        }

        public void Dispose()
        {
            _configurable.ConfigChanged -= Configurable_ConfigChanged;
        }
    }
}
