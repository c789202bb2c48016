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
            // Mirrors the fan curve choices: each entry's key becomes the display name and the
            // tuple's second item the icon; ToArray fixes the list when it is built.
            return provider.AvailableCustomSensors.Select(kv => new CustomSensorChoiceViewModel
            {
                Name = kv.Key,
                IconKind = kv.Value.Item2
            }).ToArray();
        }
    }
}
