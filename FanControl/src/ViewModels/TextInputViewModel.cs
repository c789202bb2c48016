/*
 * Dialog view model that asks the user for one line of text, holding a label and the typed input,
 * with the cancel button shown.
 */
namespace FanControl.ViewModels
{
    public class TextInputViewModel : OkCancelDialogViewModel
    {
        private string _label;
        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }
        
        private string _input;
        public string Input
        {
            get => _input;
            set => SetProperty(ref _input, value);
        }
        
        public TextInputViewModel()
        {
            CancelVisible = true;
        }
    }
}
