/*
 * Shows a question dialog that embeds a fan identification view over the given controls and, once
 * it closes, returns each control paired with its NickName. Confirming gives the pairs; cancelling
 * gives an empty dictionary.
 */
using FanControl.Domain;
using FanControl.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using FanRes = FanControl.Resources.AssistedSetup;
using Res = FanControl.Resources.Common;

namespace FanControl.ViewModels.Utilities
{
    public class FanIdentificationUtility
    {
        private readonly IDispatcher _dispatcher;
        /// <summary>
        /// Enumerated once for the embedded view and again when building the result, so it should
        /// yield the same controls each time.
        /// </summary>
        private readonly IEnumerable<ControlViewModel> _controlsToTest;

        public FanIdentificationUtility(IDispatcher dispatcher, IEnumerable<ControlViewModel> controlsToTest)
        {
            _dispatcher = dispatcher;
            _controlsToTest = controlsToTest;
        }

        public async Task<IDictionary<ControlViewModel, string>> Run(IDialogService dialogService)
        {
            var fanIdentificationViewModel = new FanIdentificationViewModel(_controlsToTest, _dispatcher); 

            var vm = new MessageViewModel(_dispatcher, dialogService)
            {
                Title = FanRes.IdentificationDescription,
                Text = FanRes.IdentificationInstructions,
                Icon = PackIconKind.Question,
                Alignment = System.Windows.TextAlignment.Justify,
                OkText = Res.Ok,
                CancelVisible = true,
                Items = 
                { 
                    fanIdentificationViewModel
                }
            };

            // Control resumes only after the dialog closes, so OkPressed and the NickName values
            // are read in their final state.
            await dialogService.ShowDialog<MessageDialog>(vm);

            // Cancel yields an empty dictionary, never null. ToDictionary throws if the sequence
            // contains the same control twice.
            return vm.OkPressed ?
                _controlsToTest.ToDictionary(x => x, x => x.NickName) :
                new Dictionary<ControlViewModel, string>();
        }
    }
}
