/*
 * Builds and shows message dialogs: a donation prompt whose text depends on usage counts, and
 * three help texts for controls, curves and custom sensors. Each method fills a new
 * MessageViewModel with localized resource strings put together by TextFormatter, then passes it
 * to the dialog service as a MessageDialog. The donation dialog adds a checkbox and returns its
 * view model once the dialog closes, so the caller can read which button was pressed and the
 * checkbox state. The help dialogs return the show task directly.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using FanControl.Domain;
using FanControl.Models;
using FanControl.Resources;
using FanControl.Views;
using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels.Utilities
{
    public class HelpDialogs
    {
        private readonly IDispatcher _dispatcher;
        private readonly IDialogService _dialogService;

        public HelpDialogs(IDispatcher dispatcher, IDialogService dialogService)
        {
            _dispatcher = dispatcher;
            _dialogService = dialogService;
        }

        public async Task<MessageViewModel> DonationMessageDialog((int, int, int) usage)
        {
            // The usage tuple has the same shape as the result of DonationUsageCounter.Count. When
            // Item2 is above 0, Item1 and a part 3b built from Item2 go into part 3a, and a part
            // 3c for Item3 is added only if Item3 is above 0; otherwise that slot is empty. When
            // Item2 is 0, the fixed part 3d is used instead. For example, (4, 2, 0) gives 3a with
            // 4, 3b with 2 and an empty third argument.
            var curvesAddress = usage.Item2 > 0 ? string.Format(Dialogs.PaypalDialogPart3a, usage.Item1, string.Format(Dialogs.PaypalDialogPart3b, usage.Item2), usage.Item3 > 0 ? string.Format(Dialogs.PaypalDialogPart3c, usage.Item3) : "") : Dialogs.PaypalDialogPart3d;
            var text = TextFormatter.Paragraphs(Dialogs.PaypalDialogPart1, Dialogs.PaypalDialogPart2, curvesAddress, Dialogs.PaypalDialogPart4, Dialogs.PaypalDialogPart5, Dialogs.PaypalDialogPart6, Dialogs.PaypalDialogPart7);

            var dialogViewModel = new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = AboutPage.Donate,
                Text = text,
                Icon = PackIconKind.Paypal,
                OkText = AboutPage.Donate,
                OptionalText = HomePage.About,
                CancelText = Common.Close,
                CancelVisible = true,
            };

            // The checkbox starts unchecked and can only be reached through Items on the returned
            // view model.
            dialogViewModel.Items.Add(new CheckboxViewModel(_dispatcher)
            {
                IsChecked = false,
                Text = Dialogs.HidePopup
            });

            // Awaiting here means the returned view model holds the user's choice rather than its
            // starting state.
            await _dialogService.ShowDialog<MessageDialog>(dialogViewModel);
            return dialogViewModel;
        }

        /// <summary>
        /// The help dialogs have no cancel button and return the show task without awaiting it, so
        /// awaiting is left to the caller.
        /// </summary>
        public Task Controls()
        {
            var dialogViewModel = new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = HomePage.Controls,
                Icon = PackIconKind.FanOutline,
                Alignment = TextAlignment.Justify,
                CancelVisible = false,
                Text = TextFormatter.Paragraphs(
                    Dialogs.ControlHelpPart1,
                    Dialogs.ControlHelpPart2,
                    Dialogs.ControlHelpPart3,
                    Dialogs.ControlHelpPart4,
                    TextFormatter.BulletPoints(
                        (ControlCard.StepUp, ControlCard.StepHelp),
                        (ControlCard.StepDown, ControlCard.StepHelp),
                        (ControlCard.StartPercent, ControlCard.StartPercentHelp),
                        (ControlCard.StopPercent, ControlCard.StopPercentHelp),
                        (ControlCard.Offset, ControlCard.OffsetHelp),
                        (ControlCard.MinimumPercent, ControlCard.MinPercentHelp),
                        (ControlCard.MaximumPercent, ControlCard.MaxPercentHelp)))
            };

            return _dialogService.ShowDialog<MessageDialog>(dialogViewModel);
        }

        public Task Curves()
        {
            var dialogViewModel = new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = HomePage.Curves,
                Icon = PackIconKind.LightningBoltOutline,
                Alignment = TextAlignment.Justify,
                CancelVisible = false,
                Text = TextFormatter.Paragraphs(
                    Dialogs.CurveHelpPart1,
                    Dialogs.CurveHelpPart2,
                    Dialogs.CurveHelpPart3)
            };

            return _dialogService.ShowDialog<MessageDialog>(dialogViewModel);
        }
        public Task CustomSensors()
        {
            var dialogViewModel = new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = HomePage.CustomSensors,
                Icon = PackIconKind.ClipboardTextOutline,
                Alignment = TextAlignment.Justify,
                CancelVisible = false,
                Text = TextFormatter.Paragraphs(
                    Dialogs.CustomSensorsHelpPart1,
                    Dialogs.CustomSensorsHelpPart2,
                    Dialogs.CustomSensorsHelpPart3)
            };

            return _dialogService.ShowDialog<MessageDialog>(dialogViewModel);
        }
    }
}
