/*
 * Adds the content of a simple message dialog to the Ok/Cancel behaviour: an icon, a title, body
 * text and text alignment, each raising change notification. One constructor closes through the
 * dialog service and the other through a supplied action. Error builds a message with a single Ok
 * button.
 */
using System.Windows;

using FanControl.Domain;

using MaterialDesignThemes.Wpf;

using Common = FanControl.Resources.Common;

namespace FanControl.ViewModels
{
    public class MessageViewModel : OkCancelDialogViewModel
    {
        public MessageViewModel(IDispatcher dispatcher, IDialogService dialogService) : base(dispatcher, dialogService)
        {
        }

        public MessageViewModel(IDispatcher dispatcher, System.Action closeDialog) : base(dispatcher, closeDialog)
        {
        }

        /// <summary>
        /// The object initializer runs after the constructor, so these values override the base
        /// defaults; hiding Cancel leaves only Ok.
        /// </summary>
        public static MessageViewModel Error(IDispatcher dispatcher, IDialogService dialogService, string text) => new MessageViewModel(dispatcher, dialogService)
        {
            Icon = PackIconKind.Error,
            Title = Common.Error,
            Text = text,
            CancelVisible = false
        };

        /// <summary>
        /// Nullable, so a message can have no icon; it is null until set.
        /// </summary>
        public PackIconKind? Icon { get => _icon; set => SetProperty(ref _icon, value); }

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public string Text { get => _text; set => SetProperty(ref _text, value); }

        /// <summary>
        /// Defaults to TextAlignment.Left, the enum's zero value.
        /// </summary>
        public TextAlignment Alignment { get => _alignment; set => SetProperty(ref _alignment, value); }

        private PackIconKind? _icon;

        private string _text;

        private TextAlignment _alignment;

        private string _title;
    }
}
