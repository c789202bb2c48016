using System.Collections.ObjectModel;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Service;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Makes the custom sensor cards of the main window. The card type is picked by the
    /// <see cref="ICustomSensorFactory"/>; this factory gives the cards what they share: the main window's sensor
    /// list, name validation and delete, the dialogs, the clock and the temperature unit.
    /// </summary>
    public class CustomSensorViewModelFactory
    {
        private readonly IApplicationContext _context;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly ICustomSensorFactory _customSensorFactory;

        public CustomSensorViewModelFactory(IApplicationContext context, IWindowsSettings windowsSettings, IApplicationState state, IApplicationClock applicationClock, MainWindowViewModel mainWindowViewModel, IDialogService dialogService, ILogger logger, ICustomSensorFactory customSensorFactory)
        {
            _context = context;
            _mainWindowViewModel = mainWindowViewModel;
            _customSensorFactory = customSensorFactory;
            ApplicationClock = applicationClock;
            DialogService = dialogService;
        }

        public IDispatcher Dispatcher => _context;

        public IDialogService DialogService { get; }

        public IApplicationClock ApplicationClock { get; }

        /// <summary>
        /// The temperatures and custom sensors a custom sensor can read from.
        /// </summary>
        public ObservableCollection<ISensorSourceViewModel> TempSources => _mainWindowViewModel.TempSensors;

        public ITemperatureUnitProvider TemperatureUnitProvider => _mainWindowViewModel.WindowSettings.TemperatureUnitProvider;

        public bool ValidateName(string name) => _mainWindowViewModel.ValidateCustomSensorNameAndNotify(name);

        public void Delete(ISensorId sensor) => _mainWindowViewModel.DeleteCustomSensor(sensor);

        public ISensorSourceViewModel CreateViewModel(IConfigured<ISensorConfig> customSensor)
        {
            return _customSensorFactory.CreateViewModel(customSensor, this);
        }
    }
}
