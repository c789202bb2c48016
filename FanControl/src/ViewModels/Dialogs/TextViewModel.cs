using System.Windows;

using FanControl.MVVM;

namespace FanControl.ViewModels
{
    /// <summary>
    /// A paragraph of text shown among a dialog's items.
    /// </summary>
    public class TextViewModel : ViewModel
    {
        public string Text { get => _text; set => SetProperty(ref _text, value); }

        public TextAlignment Alignment { get => _alignment; set => SetProperty(ref _alignment, value); }

        private string _text;

        private TextAlignment _alignment;
    }
}
