using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    /// <summary>
    /// A labelled checkbox shown among a dialog's items; the caller reads IsChecked once the dialog
    /// has closed.
    /// </summary>
    public class CheckboxViewModel : ViewModel
    {
        public CheckboxViewModel(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        public string Text { get => _text; set => SetProperty(ref _text, value); }

        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }

        private string _text;

        private bool _isChecked;
    }
}
