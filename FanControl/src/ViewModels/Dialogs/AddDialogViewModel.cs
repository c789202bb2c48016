/*
 * Builds the dialog's fan curve and custom sensor choice lists once, in the constructor, from the
 * two providers.
 */
using System.Collections.Generic;

using FanControl.MVVM;

namespace FanControl.ViewModels.Dialogs
{
    internal class AddDialogViewModel : ViewModel
    {
        public AddDialogViewModel(IFanCurveProvider<MainWindowViewModel> curveProvider,
                                  ICustomSensorProvider<MainWindowViewModel> customSensorProvider)
        {
            // Both lists are snapshots, so entries the providers add later appear only in a newly
            // built dialog model.
            FanCurve = FanCurveChoiceViewModel.GetChoices(curveProvider);
            CustomSensors = CustomSensorChoiceViewModel.GetChoices(customSensorProvider);
        }

        public IReadOnlyCollection<FanCurveChoiceViewModel> FanCurve { get; }

        public IReadOnlyCollection<CustomSensorChoiceViewModel> CustomSensors { get; }
    }
}
