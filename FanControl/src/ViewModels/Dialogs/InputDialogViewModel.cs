using System.IO;
using System.Linq;

using FanControl.Domain;

using ConfigDialogs = FanControl.Resources.ConfigDialogs;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Message dialog with one line of input, e.g. the name of a new configuration. OK stays
    /// disabled until the input can be used as a file name.
    /// </summary>
    public class InputDialogViewModel : MessageViewModel
    {
        public InputDialogViewModel(IDispatcher dispatcher, IDialogService dialogService) : base(dispatcher, dialogService)
        {
        }

        /// <summary>
        /// Hint shown in the empty input box.
        /// </summary>
        public string Hint { get; set; } = ConfigDialogs.ConfigName;

        public string Input { get => _input; set => SetPropertyAndDo(ref _input, value, RaiseOkCommandCanExecuteChanged); }

        protected override bool OkCommandCanExecute() => IsValidName(Input);

        /// <summary>
        /// A usable name has a character other than white space and none that a file name may not
        /// hold.
        /// </summary>
        public static bool IsValidName(string name)
            => !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.Trim('.', ' ').Length > 0;

        private string _input;
    }
}
