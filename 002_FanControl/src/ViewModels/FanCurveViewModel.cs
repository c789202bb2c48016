using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;
using FanControl.Views;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Base of the fan curve cards. The card is its curve's config: an edit pushes SerializeConfig() (the card
    /// itself) to the domain curve, and a config the domain sets from elsewhere is read back through
    /// DoUpdateFromConfig. Dispose drops the subscription to the domain curve.
    /// </summary>
    public abstract class FanCurveViewModel<TConfig> : ViewModel, IFanCurveViewModel, IDisposable
        where TConfig : IFanCurveConfig
    {
        private readonly IConfigurableFanCurve<TConfig> _configurable;
        private readonly Func<string, bool> _validateName;
        private readonly Action<IFanCurveViewModel> _deleteFanCurve;
        protected readonly IDialogService _dialogService;
        private string _name;
        private bool _isHidden;
        private CommandMode _commandMode;
        /// <summary>
        /// True while the fields are read from a config: the setters then push nothing back.
        /// </summary>
        private bool _updatingFromConfig;
        /// <summary>
        /// True while this card pushes its config: the domain's ConfigChanged for it is not read back.
        /// </summary>
        private bool _pushingConfig;

        protected FanCurveViewModel(
            IConfigurableFanCurve<TConfig> configurable,
            Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve,
            IDialogService dialogService,
            IDispatcher dispatcher)
            : base(dispatcher)
        {
            _configurable = configurable;
            _validateName = validateName;
            _deleteFanCurve = deleteFanCurve;
            _dialogService = dialogService;
            Dispatcher = dispatcher;

            DeleteCommand = new Command(() => _deleteFanCurve(this));
            HelpDialogCommand = new AsyncCommand(ShowHelpDialog);

            // The derived card reads the config itself once its own fields are set up.
            _configurable.ConfigChanged += Configurable_ConfigChanged;
        }

        public IDispatcher Dispatcher { get; }

        public ICommand DeleteCommand { get; }

        public ICommand HelpDialogCommand { get; }

        /// <summary>
        /// A new name is kept only when the validation accepts it (names are unique among the curves).
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;

                if (ValidateAndSetProperty(_validateName, ref _name, value))
                    PushConfig();
            }
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetPropertyAndPushConfig(ref _isHidden, value);
        }

        public CommandMode CommandMode
        {
            get => GetCommandMode();
            set => SetCommandMode(mode => SetPropertyAndPushConfig(ref _commandMode, mode, nameof(CommandMode)), value);
        }

        public float? GetCommand() => _configurable.GetCommand();

        protected virtual CommandMode GetCommandMode() => _commandMode;

        /// <summary>
        /// <paramref name="setMode"/> stores the mode and pushes the config; an override can refuse the change or do
        /// more around it. Returns whether the mode changed.
        /// </summary>
        protected virtual bool SetCommandMode(Func<CommandMode, bool> setMode, CommandMode value) => setMode(value);

        /// <summary>
        /// Reads every field from <paramref name="config"/> without pushing anything back, then refreshes all
        /// bindings.
        /// </summary>
        protected void UpdateFromConfig(TConfig config)
        {
            _updatingFromConfig = true;
            try
            {
                DoUpdateFromConfig(config);
            }
            finally
            {
                _updatingFromConfig = false;
            }

            RaisePropertyChanged(string.Empty);
        }

        protected virtual void DoUpdateFromConfig(TConfig config)
        {
            _name = config.Name;

            if (config is IHidden hidden)
                _isHidden = hidden.IsHidden;

            if (config is ICommandMode commandMode)
                _commandMode = commandMode.CommandMode;
        }

        protected abstract TConfig SerializeConfig();

        /// <summary>
        /// Hands the current config to the domain curve, which computes its command from it.
        /// </summary>
        protected void PushConfig()
        {
            if (_updatingFromConfig)
                return;

            _pushingConfig = true;
            try
            {
                _configurable.UpdateConfig(SerializeConfig());
            }
            finally
            {
                _pushingConfig = false;
            }
        }

        protected bool SetPropertyAndPushConfig<T>(ref T field, T value, [CallerMemberName] string memberName = "")
        {
            return SetPropertyAndDo(ref field, value, PushConfig, memberName);
        }

        protected abstract MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService);

        private async Task ShowHelpDialog()
        {
            var viewModel = GetHelpDialogViewModel(Dispatcher, _dialogService);
            // Help has only the confirm button.
            viewModel.CancelVisible = false;

            await _dialogService.ShowDialog<MessageDialog>(viewModel);
        }

        /// <summary>
        /// The domain may replace the config from its own thread (a renamed sensor, a curve it follows); the card
        /// reads it on the UI thread.
        /// </summary>
        private void Configurable_ConfigChanged()
        {
            if (_pushingConfig)
                return;

            Dispatcher.Invoke(() => UpdateFromConfig(_configurable.Config));
        }

        public virtual void Dispose()
        {
            _configurable.ConfigChanged -= Configurable_ConfigChanged;
        }
    }
}
