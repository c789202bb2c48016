/*
 * View model for one fan-curve choice, with its display name, icon kind and command. Each setter
 * goes through SetProperty, so bound views are told when a value changes.
 */
using FanControl.MVVM;
using MaterialDesignThemes.Wpf;
using System.Windows.Input;

namespace FanControl.ViewModels
{
    public class FanCurveChoiceModel : ViewModel
    {
        private ICommand _command;
        private string _name;
        private PackIconKind _packIconKind;

        public ICommand Command
        {
            get => _command;
            set => SetProperty(ref _command, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public PackIconKind PackIconKind
        {
            get => _packIconKind;
            set => SetProperty(ref _packIconKind, value);
        }
    }
}
