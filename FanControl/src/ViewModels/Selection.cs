/*
 * Wraps an item with a bindable Selected flag; the item is fixed and only the flag changes.
 */
using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    public class Selection<T> : ViewModel
    {
        public Selection(IDispatcher dispatcher, T item, bool selected = false) : base(dispatcher)
        {
            Item = item;
            // The initial value goes straight into the field, so no change notification is raised
            // during construction.
            _selected = selected;
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public T Item { get; }

        private bool _selected;
    }
}
