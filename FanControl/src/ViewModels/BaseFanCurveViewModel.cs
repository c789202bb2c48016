/*
 * Abstract base for fan curve view models that holds a name, a hidden flag and a command mode, and
 * exposes delete and help commands. Every name assignment passes through the validation delegate
 * supplied by the owner. Every command mode assignment goes through the overridable SetCommandMode
 * hook, so a subclass can wrap the store. Delete hands this instance to the owner's callback, and
 * the help command asks the subclass for a message view model and shows it through the dialog
 * service.
 */
using System;
using System.Windows.Input;
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;
using FanControl.Views;

namespace FanControl.ViewModels
{
    public abstract class BaseFanCurveViewModel : ViewModel, IFanCurveViewModel
    {
        private readonly Func<string, bool> _validateName;
        private readonly Action<IFanCurveViewModel> _deleteFanCurve;
        private string _name;
        private bool _isHidden;
        protected readonly IDialogService _dialogService;

        protected CommandMode _commandMode;

        /// <summary>
        /// Chains to the name constructor first, then copies the hidden flag and command mode;
        /// _commandMode is written directly, so SetCommandMode and change notification are skipped.
        /// </summary>
        public BaseFanCurveViewModel(IFanCurveConfig config, Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve, IDialogService dialogService)
            : this(config.Name, validateName, deleteFanCurve, dialogService)
        {
            IsHidden = config.IsHidden;
            _commandMode = config.CommandMode;
        }

        public BaseFanCurveViewModel(string name, Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve, IDialogService dialogService)
        {
            _validateName = validateName;
            _deleteFanCurve = deleteFanCurve;
            _dialogService = dialogService;
            // Assigned through the property so the initial name is validated, which needs
            // _validateName set above.
            Name = name;

            DeleteCommand = new Command(Delete);
            HelpDialogCommand = new AsyncCommand(ShowHelpDialog);
        }

        public CommandMode CommandMode
        {
            get => _commandMode;
            set => SetCommandMode(v => SetProperty(ref _commandMode, v), value);
        }

        protected virtual bool SetCommandMode(Func<CommandMode, bool> setMode, CommandMode value) => setMode(value);

        public string Name
        {
            get => _name;
            set => ValidateAndSetProperty(_validateName, ref _name, value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetProperty(ref _isHidden, value);
        }

        public ICommand DeleteCommand { get; }

        public ICommand HelpDialogCommand { get; }

        protected virtual void Delete()
        {
            _deleteFanCurve(this);
        }

        async System.Threading.Tasks.Task ShowHelpDialog()
        {
            var vm = GetHelpDialogViewModel();
            // Only a confirm button is shown.
            vm.CancelVisible = false;
           
            await _dialogService.ShowDialog<MessageDialog>(vm);
        }

        public abstract float? GetCommand();
        protected abstract MessageViewModel GetHelpDialogViewModel();
    }
}
