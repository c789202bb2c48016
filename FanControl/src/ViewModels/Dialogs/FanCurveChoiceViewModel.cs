using System.Collections.Generic;
using System.Linq;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels.Dialogs
{
    internal class FanCurveChoiceViewModel
    {
        private FanCurveChoiceViewModel()
        {
        }

        public string Name { get; private set; }

        public PackIconKind IconKind { get; private set; }

        public static IReadOnlyCollection<FanCurveChoiceViewModel> GetChoices(IFanCurveProvider<MainWindowViewModel> provider)
        {
            // ToArray snapshots the provider's entries so the dialog binds to a fixed list; the
            // order follows the provider's enumeration, and only each choice's name and icon are
            // kept.
            return provider.AvailableFanCurves.Select(choice => new FanCurveChoiceViewModel
            {
                Name = choice.Name,
                IconKind = choice.Icon
            }).ToArray();
        }
    }
}
