using System.Collections.Generic;

using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    /// <summary>
    /// A titled choice among fixed options shown among a dialog's items; SelectedOption raises
    /// PropertyChanged, so callers can act on each pick.
    /// </summary>
    public class ComboboxViewModel : ViewModel
    {
        public ComboboxViewModel(string title, string[] options, IDispatcher dispatcher, string symbol) : base(dispatcher)
        {
            Title = title;
            Options = options;
            Symbol = symbol;
        }

        public string Title { get; }

        public IReadOnlyList<string> Options { get; }

        /// <summary>
        /// Label of the options' column.
        /// </summary>
        public string Symbol { get; }

        public string SelectedOption { get => _selectedOption; set => SetProperty(ref _selectedOption, value); }

        private string _selectedOption;
    }
}
