/*
 * Provides a title and status text for a progress display, each raising change notification when
 * set, as this type's IProgress implementation.
 */
using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    public class ProgressViewModel : ViewModel, IProgress
    {
        public ProgressViewModel(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        public string Text { get => _text; set => SetProperty(ref _text, value); }

        public string Title { get => _title; set => SetProperty(ref _title, value); }
        private string _text;

        private string _title;
    }
}
