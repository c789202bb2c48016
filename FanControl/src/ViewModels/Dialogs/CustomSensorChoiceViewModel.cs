using System.Collections.Generic;
using System.Linq;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels.Dialogs
{
    internal class CustomSensorChoiceViewModel
    {
        private CustomSensorChoiceViewModel()
        {
        }

        public string Name { get; private set; }

        public PackIconKind IconKind { get; private set; }

        public static IReadOnlyCollection<CustomSensorChoiceViewModel> GetChoices(ICustomSensorProvider<MainWindowViewModel> provider)
        {
            // Mirrors the fan curve choices: each choice's name becomes the display name and its
            // icon the icon; ToArray fixes the list when it is built.
            return provider.AvailableCustomSensors.Select(choice => new CustomSensorChoiceViewModel
            {
                Name = choice.Name,
                IconKind = choice.Icon
            }).ToArray();
        }
    }
}
