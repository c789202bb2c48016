using System.Collections.ObjectModel;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Service;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Makes the fan curve cards of the main window. The card type is picked by the <see cref="IFanCurveFactory"/>;
    /// this factory gives the cards what they share: the main window's lists, name validation and delete, the
    /// dialogs, the clock and the temperature unit.
    /// </summary>
    public class FanCurveViewModelFactory
    {
        private readonly IApplicationContext _context;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IFanCurveFactory _fanCurveFactory;

        public FanCurveViewModelFactory(IApplicationContext context, IWindowsSettings windowsSettings, IApplicationState state, IApplicationClock applicationClock, MainWindowViewModel mainWindowViewModel, IDialogService dialogService, ILogger logger, IFanCurveFactory fanCurveFactory)
        {
            _context = context;
            _mainWindowViewModel = mainWindowViewModel;
            _fanCurveFactory = fanCurveFactory;
            ApplicationClock = applicationClock;
            DialogService = dialogService;
        }

        public IDispatcher Dispatcher => _context;

        public IDialogService DialogService { get; }

        public IApplicationClock ApplicationClock { get; }

        public ObservableCollection<ISensorSourceViewModel> TempSources => _mainWindowViewModel.TempSensors;

        public ObservableCollection<IFanCurveViewModel> FanCurves => _mainWindowViewModel.FanCurves;

        public ObservableCollection<ControlViewModel> Controls => _mainWindowViewModel.Controls;

        public ITemperatureUnitProvider TemperatureUnitProvider => _mainWindowViewModel.WindowSettings.TemperatureUnitProvider;

        public bool ValidateName(string name) => _mainWindowViewModel.ValidateFanCurveNameAvailableAndNotify(name);

        public void Delete(IFanCurveViewModel fanCurve) => _mainWindowViewModel.DeleteFanCurve(fanCurve);

        public IFanCurveViewModel CreateViewModel(IConfiguredFanCurve<IFanCurveConfig> fanCurve)
        {
            return _fanCurveFactory.CreateViewModel(fanCurve, this);
        }
    }
}
