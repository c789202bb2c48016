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
        private readonly ConfigSync<TConfig> _config;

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

            // The derived card reads the config itself once its own fields are set up; a config the domain sets from
            // elsewhere (a renamed sensor, a curve it follows) is read back on the UI thread.
            _config = new ConfigSync<TConfig>(configurable, dispatcher, UpdateFromConfig, SerializeConfig);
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
            _config.Read(() => DoUpdateFromConfig(config));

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
        protected void PushConfig() => _config.Push();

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

        public virtual void Dispose()
        {
            _config.Dispose();
        }
    }
}
