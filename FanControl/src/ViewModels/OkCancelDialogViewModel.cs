/*
 * Base model for dialogs with Ok, Cancel and an optional third button. Each command first sets its
 * own Pressed flag and then calls the close action, so the caller can read which button ended the
 * dialog. Ok is gated by the virtual OkCommandCanExecute, and subclasses call
 * RaiseOkCommandCanExecuteChanged when their condition changes. Setting CancelText or OptionalText
 * also shows or hides the matching button.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    public class OkCancelDialogViewModel : ViewModel
    {
        public ObservableCollection<ViewModel> Items { get; } = new ObservableCollection<ViewModel>();

        /// <summary>
        /// The close action is bound to the service's CloseDialog method, so service must not be
        /// null.
        /// </summary>
        public OkCancelDialogViewModel(IDispatcher dispatcher, IDialogService service) : this(dispatcher, service.CloseDialog) { }

        public OkCancelDialogViewModel(IDispatcher dispatcher, Action closeDialog) : base(dispatcher)
        {
            _closeDialog = closeDialog;

            OkCommand = new Command(() =>
            {
                // The flag is set before the dialog closes, so code that runs once it is closed
                // already sees which button was pressed.
                OkPressed = true;
                _closeDialog();
            }, OkCommandCanExecute);

            CancelCommand = new Command(() =>
            {
                CancelPressed = true;
                _closeDialog();
            });

            OptionalCommand = new Command(() =>
            {
                OptionalPressed = true;
                _closeDialog();
            });
        }

        public bool OkVisible { get => _okVisible; set => SetProperty(ref _okVisible, value); }

        public bool CancelVisible { get => _cancelVisible; set => SetProperty(ref _cancelVisible, value); }

        public bool OptionalVisible { get => _optionalVisible; set => SetProperty(ref _optionalVisible, value); }

        public string OkText { get => _okText; set => SetProperty(ref _okText, value); }

        public string CancelText
        {
            get => _cancelText;
            // A null or empty text hides Cancel, and any other text shows it.
            set => SetPropertyAndDo(ref _cancelText, value, (_, v) => CancelVisible = !string.IsNullOrEmpty(v));
        }

        public string OptionalText
        {
            get => _optionalText;
            // _optionalText starts as null and _optionalVisible as false, so the third button
            // stays hidden until a text is assigned.
            set => SetPropertyAndDo(ref _optionalText, value, (_, v) => OptionalVisible = !string.IsNullOrEmpty(v));
        }

        public ICommand OkCommand { get; }

        public ICommand OptionalCommand { get; }

        public ICommand CancelCommand { get; }

        public bool OkPressed { get; protected set; }

        public bool CancelPressed { get; private set; }

        public bool OptionalPressed { get; private set; }

        /// <summary>
        /// Returns true by default, which keeps Ok always enabled; LoadConfigDialogViewModel
        /// overrides it to require a selection.
        /// </summary>
        protected virtual bool OkCommandCanExecute() => true;

        /// <summary>
        /// The cast holds because the constructor always assigns a Command to OkCommand.
        /// </summary>
        protected void RaiseOkCommandCanExecuteChanged() => (OkCommand as Command).RaiseCanExecuteChanged();

        private readonly Action _closeDialog;

        private string _optionalText;

        private bool _optionalVisible;

        private bool _okVisible = true;

        private bool _cancelVisible = true;

        private string _okText = Resources.Common.Ok;

        /// <summary>
        /// Field initializers skip the CancelText setter, so CancelVisible starts true from its own
        /// default.
        /// </summary>
        private string _cancelText = Resources.Common.Cancel;
    }
}
