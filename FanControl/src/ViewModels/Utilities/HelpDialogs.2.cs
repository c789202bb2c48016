/*
 * Builds the donation message and the help dialogs for controls, speeds, curves and custom
 * sensors. Each method fills a MessageViewModel with resource strings joined into paragraphs by
 * TextFormatter and shows it as a MessageDialog through the dialog service. The returned task
 * completes when the dialog closes. The help dialogs hide the cancel button. The donation dialog
 * offers donate, about and close buttons plus a checkbox, and hands its view model back so the
 * caller can read it.
 */
using FanControl.Domain;
using FanControl.Resources;
using FanControl.Views;
using MaterialDesignThemes.Wpf;
using System.Threading.Tasks;
using System.Windows;
using AboutPage = FanControl.Resources.AboutPage;
using HomePage = FanControl.Resources.HomePage;

namespace FanControl.ViewModels.Utilities
{
    public class HelpDialogs
    {
        private readonly IDispatcher _dispatcher;
        private readonly IDialogService _dialogService;

        public HelpDialogs(
            IDispatcher dispatcher,
            IDialogService dialogService)
        {
            _dispatcher = dispatcher;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Part three of the text tells the usage (controls, fan curves, sensors; see
        /// DonationUsageCounter.Count): with no fan curve in use, only the part-3d text is shown;
        /// otherwise 3a takes the controls and 3b the curves, and 3c is added only when sensors are read.
        /// </summary>
        public async Task<MessageViewModel> DonationMessageDialog((int, int, int) usage)
        {
            // For example, usage (4, 2, 0) fills 3a with 4 and with the formatted 3b for 2, and 3c
            // becomes an empty string. Usage (4, 0, 5) shows 3d and drops both other counts.
            var message = TextFormatter.Paragraphs(
                Dialogs.PaypalDialogPart1,
                Dialogs.PaypalDialogPart2,
                usage.Item2 > 0 ? string.Format(Dialogs.PaypalDialogPart3a, usage.Item1, string.Format(Dialogs.PaypalDialogPart3b, usage.Item2), usage.Item3 > 0 ? string.Format(Dialogs.PaypalDialogPart3c, usage.Item3) : "") : Dialogs.PaypalDialogPart3d,
                Dialogs.PaypalDialogPart4,
                Dialogs.PaypalDialogPart5,
                Dialogs.PaypalDialogPart6,
                Dialogs.PaypalDialogPart7);

            var dialogViewModel = new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = AboutPage.Donate,
                Text = message,
                Icon = PackIconKind.HandHeart,
                OkText = AboutPage.Donate,
                OptionalText = HomePage.About,
                CancelText = Common.Close,
                CancelVisible = true
            };

            // The checkbox starts unchecked and lives in Items, so on the returned view model it
            // holds whatever state it had when the dialog closed.
            dialogViewModel.Items.Add(new CheckboxViewModel(_dispatcher)
            {
                IsChecked = false,
                Text = Dialogs.HidePopup
            });

            // Because the dialog is awaited, the view model is returned only after the dialog has
            // closed.
            await _dialogService.ShowDialog<MessageDialog>(dialogViewModel);

            return dialogViewModel;
        }

        /// <summary>
        /// Shows paragraphs of control help followed by a bulleted list that pairs each control
        /// card setting with its help text. Step up and step down share the same help string.
        /// </summary>
        public Task Controls()
        {
            return _dialogService.ShowDialog<MessageDialog>(new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = HomePage.Controls,
                Icon = PackIconKind.AssistantOutline,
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
                       (ControlCard.MinimumPercent, ControlCard.MinPercentHelp)))
            });
        }

        /// <summary>
        /// The speed help is four justified paragraphs with only the confirm button.
        /// </summary>
        public Task Speeds()
        {
            return _dialogService.ShowDialog<MessageDialog>(new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = HomePage.Speeds,
                Icon = PackIconKind.HandHeart,
                Alignment = TextAlignment.Justify,
                CancelVisible = false,
                Text = TextFormatter.Paragraphs(
                    Dialogs.SpeedHelpPart1,
                    Dialogs.SpeedHelpPart2,
                    Dialogs.SpeedHelpPart3,
                    Dialogs.SpeedHelpPart4)
            });
        }

        /// <summary>
        /// The curve help is three justified paragraphs, shown without a cancel button.
        /// </summary>
        public Task Curves()
        {
            return _dialogService.ShowDialog<MessageDialog>(new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = HomePage.Curves,
                Icon = PackIconKind.TimelineAlertOutline,
                Alignment = TextAlignment.Justify,
                CancelVisible = false,
                Text = TextFormatter.Paragraphs(
                    Dialogs.CurveHelpPart1,
                    Dialogs.CurveHelpPart2,
                    Dialogs.CurveHelpPart3)
            });
        }

        /// <summary>
        /// The custom sensor help uses the same layout as the curve help.
        /// </summary>
        public Task CustomSensors()
        {
            return _dialogService.ShowDialog<MessageDialog>(new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = HomePage.CustomSensors,
                Icon = PackIconKind.FileCodeOutline,
                Alignment = TextAlignment.Justify,
                CancelVisible = false,
                Text = TextFormatter.Paragraphs(
                    Dialogs.CustomSensorsHelpPart1,
                    Dialogs.CustomSensorsHelpPart2,
                    Dialogs.CustomSensorsHelpPart3)
            });
        }
    }
}
