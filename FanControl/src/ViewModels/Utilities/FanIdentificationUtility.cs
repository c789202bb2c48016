/*
 * Shows a message dialog that hosts a FanIdentificationViewModel for the given controls. When the
 * dialog closes, each control is mapped to its NickName if OK was pressed; otherwise an empty
 * dictionary is returned.
 */
using FanControl.Domain;
using FanControl.Resources;
using FanControl.Views;
using MaterialDesignThemes.Wpf;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace FanControl.ViewModels.Utilities
{
    public class FanIdentificationUtility
    {
        private readonly IDispatcher _dispatcher;
        private readonly IEnumerable<ControlViewModel> _controlsToTest;

        public FanIdentificationUtility(IDispatcher dispatcher, IEnumerable<ControlViewModel> controlsToTest)
        {
            _dispatcher = dispatcher;
            // The sequence is kept as given, not copied, so it is enumerated once for the dialog
            // and again when the result is built.
            _controlsToTest = controlsToTest;
        }

        public async System.Threading.Tasks.Task<IDictionary<ControlViewModel, string>> Run(IDialogService dialogService)
        {
            var fanIdentificationViewModel = new FanIdentificationViewModel(_controlsToTest, _dispatcher);

            var dialogViewModel = new MessageViewModel(_dispatcher, dialogService)
            {
                Title = AssistedSetup.IdentificationDescription,
                Text = AssistedSetup.IdentificationInstructions,
                Icon = PackIconKind.InformationOutline,
                Alignment = TextAlignment.Justify,
                OkText = Common.Ok,
                CancelVisible = true,
                Items = { fanIdentificationViewModel },
            };

            await dialogService.ShowDialog<MessageDialog>(dialogViewModel);

            // Cancelling gives an empty dictionary rather than null, so callers can iterate the
            // result without a null check.
            return dialogViewModel.OkPressed ? _controlsToTest.ToDictionary(x => x, x => x.NickName) : new Dictionary<ControlViewModel, string>();
        }
    }
}
