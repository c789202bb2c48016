using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using FanControl.Domain;
using FanControl.Domain.Service;
using FanControl.MVVM;
using FanControl.Serializable;
using FanControl.ViewModels.Utilities;

using MaterialDesignColors.ColorManipulation;
using MaterialDesignThemes.Wpf;

using TrayIconsPage = FanControl.Resources.TrayIconsPage;

namespace FanControl.ViewModels
{
    /// <summary>
    /// The window's settings. Display settings (theme, colours, unit, tray icons, card options) are
    /// saved with the configuration under "MainWindow" through MainWindowViewModel; window placement,
    /// language, font and one-off flags are kept in the cache under "Main", which the start reads
    /// (StartMinimized) before any window exists. Start with Windows and the service's start on boot
    /// are read from and written to Windows itself.
    /// </summary>
    public class WindowSettingsViewModel : ViewModel, IWindowConfig, IDisposable
    {
        public const string CACHE_KEY = "Main";

        /// <summary>
        /// How long after the last donation popup another one is due.
        /// </summary>
        private static readonly TimeSpan POPUP_INTERVAL = TimeSpan.FromDays(30);

        private readonly IApplicationContext _context;
        private readonly IDialogService _dialogService;
        private readonly IIsButtonHidden _isButtonHidden;
        private readonly IWindowsSettings _windowsSettings;
        private readonly ISnackbarMessageQueue _messageQueue;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IApplicationState _state;
        private readonly IEnumerable<TemperatureSensorViewModel> _temperatureSensors;
        private readonly TemperatureUnitViewModel _temperatureUnit;
        private readonly PaletteHelper _paletteHelper = new PaletteHelper();
        private readonly Windows.UI.ViewManagement.UISettings _uiSettings = new Windows.UI.ViewManagement.UISettings();
        private readonly IDisposable _cacheRegistration;

        private SerializableCache _cache;

        private string _title;
        private double _top;
        private double _left;
        private double _width = 1200;
        private double _height = 800;
        private WindowState _windowState;
        private bool _leftDrawerOpen = true;
        private bool _firstLaunch = true;
        private bool _startMinimized;
        private bool _disableDonationPopup;
        private DateTime _popupShownDateTime;
        private string _cultureSymbol;
        private string _selectedFont;

        private bool _horizontalUIOrientation;
        private bool _showHiddenCards;
        private bool _hideCalibration;
        private bool _hideFanSpeedCards;
        private BaseTheme _selectedBaseTheme;
        private bool _syncThemeWithWindows;
        private Color _primaryColor;
        private Color _secondaryColor;
        private bool _syncTrayIconColorWithWindows = true;
        private Color _selectedTrayIconColor = TrayIconViewModel.DEFAULT_COLOR;
        private bool _fahrenheit;

        public WindowSettingsViewModel(
            IApplicationContext context,
            IDialogService dialogService,
            IIsButtonHidden isButtonHidden,
            IWindowsSettings windowsSettings,
            ISnackbarMessageQueue messageQueue,
            MainWindowViewModel mainWindowViewModel,
            IApplicationState state,
            IEnumerable<TemperatureSensorViewModel> temperatureSensors) : base(context)
        {
            _context = context;
            _dialogService = dialogService;
            _isButtonHidden = isButtonHidden;
            _windowsSettings = windowsSettings;
            _messageQueue = messageQueue;
            _mainWindowViewModel = mainWindowViewModel;
            _state = state;
            _temperatureSensors = temperatureSensors;
            _temperatureUnit = new TemperatureUnitViewModel(context);

            // The theme as the application starts with it, until a saved one is restored.
            var theme = _paletteHelper.GetTheme();
            _primaryColor = theme.PrimaryMid.Color;
            _secondaryColor = theme.SecondaryMid.Color;

            AvailableCultures = GetAvailableCultures();
            AvailableFonts = Fonts.SystemFontFamilies.Select(x => x.Source).OrderBy(x => x).ToArray();

            AddTrayIconCommand = new Command<ISensorSourceViewModel>(AddTrayIcon);
            RemoveTrayIconCommand = new Command<TrayIconViewModel>(x => TrayIcons.Remove(x));

            RestoreCache();
            _cacheRegistration = _state.RegisterToCache(CACHE_KEY, SerializeCache);

            _uiSettings.ColorValuesChanged += UISettings_ColorValuesChanged;
        }

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        // Window placement, bound two-way by the main window and kept in the cache.
        public double Top { get => _top; set => SetProperty(ref _top, value); }

        public double Left { get => _left; set => SetProperty(ref _left, value); }

        public double Width { get => _width; set => SetProperty(ref _width, value); }

        public double Height { get => _height; set => SetProperty(ref _height, value); }

        public WindowState WindowState { get => _windowState; set => SetProperty(ref _windowState, value); }

        public bool LeftDrawerOpen { get => _leftDrawerOpen; set => SetProperty(ref _leftDrawerOpen, value); }

        /// <summary>
        /// True until the first launch has run (welcome, language, assisted setup); the main window
        /// opens centred meanwhile.
        /// </summary>
        public bool FirstLaunch { get => _firstLaunch; set => SetProperty(ref _firstLaunch, value); }

        /// <summary>
        /// Start in the tray without opening the window. Kept in the cache, because the start reads it
        /// before any configuration is loaded.
        /// </summary>
        public bool StartMinimized { get => _startMinimized; set => SetProperty(ref _startMinimized, value); }

        public bool DisableDonationPopup { get => _disableDonationPopup; set => SetProperty(ref _disableDonationPopup, value); }

        public DateTime PopupShownDateTime { get => _popupShownDateTime; set => SetProperty(ref _popupShownDateTime, value); }

        public bool PopUpShownIsDue() => DateTime.Now - PopupShownDateTime > POPUP_INTERVAL;

        /// <summary>
        /// The language codes the resources carry, the default language first.
        /// </summary>
        public IReadOnlyList<string> AvailableCultures { get; }

        /// <summary>
        /// The language of the UI strings; null follows Windows.
        /// </summary>
        public string CultureSymbol
        {
            get => _cultureSymbol;
            set => SetPropertyAndDo(ref _cultureSymbol, value, () => ApplyCulture(value));
        }

        public IReadOnlyList<string> AvailableFonts { get; }

        /// <summary>
        /// The font family of the window and the tray menus; null keeps the theme's font.
        /// </summary>
        public string SelectedFont
        {
            get => _selectedFont;
            set => SetPropertyAndDo(ref _selectedFont, value, () => ApplyFont(value));
        }

        /// <summary>
        /// Start the program when the user logs on: a task Windows runs, read from and written to
        /// Windows directly.
        /// </summary>
        public bool StartupWindows
        {
            get => _windowsSettings.GetStartWithWindows();
            set
            {
                _windowsSettings.SetStartWithWindows(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Start the service when Windows starts, read from and written to Windows directly.
        /// </summary>
        public bool StartServiceOnBoot
        {
            get => _windowsSettings.GetStartServiceOnBoot();
            set
            {
                _windowsSettings.SetStartServiceOnBoot(value);
                RaisePropertyChanged();
            }
        }

        public bool HorizontalUIOrientation { get => _horizontalUIOrientation; set => SetProperty(ref _horizontalUIOrientation, value); }

        public bool ShowHiddenCards { get => _showHiddenCards; set => SetProperty(ref _showHiddenCards, value); }

        public bool HideCalibration { get => _hideCalibration; set => SetProperty(ref _hideCalibration, value); }

        public bool HideFanSpeedCards { get => _hideFanSpeedCards; set => SetProperty(ref _hideFanSpeedCards, value); }

        public IReadOnlyList<BaseTheme> AvailableBaseThemes { get; } = (BaseTheme[])Enum.GetValues(typeof(BaseTheme));

        public BaseTheme SelectedBaseTheme
        {
            get => _selectedBaseTheme;
            set => SetPropertyAndDo(ref _selectedBaseTheme, value, ApplyTheme);
        }

        /// <summary>
        /// Follow Windows' light or dark app theme instead of SelectedBaseTheme's own choice.
        /// </summary>
        public bool SyncThemeWithWindows
        {
            get => _syncThemeWithWindows;
            set => SetPropertyAndDo(ref _syncThemeWithWindows, value, SyncThemeFromWindows);
        }

        public Color PrimaryColor
        {
            get => _primaryColor;
            set => SetPropertyAndDo(ref _primaryColor, value, ApplyTheme);
        }

        public Color SecondaryColor
        {
            get => _secondaryColor;
            set => SetPropertyAndDo(ref _secondaryColor, value, ApplyTheme);
        }

        /// <summary>
        /// Tray icons follow Windows' background (black or white) instead of SelectedTrayIconColor.
        /// The tray icons redraw on SelectedTrayIconColor's change notification, so it is raised too.
        /// </summary>
        public bool SyncTrayIconColorWithWindows
        {
            get => _syncTrayIconColorWithWindows;
            set => SetPropertyAndDo(ref _syncTrayIconColorWithWindows, value, () => RaisePropertyChanged(nameof(SelectedTrayIconColor)));
        }

        /// <summary>
        /// Colour of the default tray icon.
        /// </summary>
        public Color SelectedTrayIconColor { get => _selectedTrayIconColor; set => SetProperty(ref _selectedTrayIconColor, value); }

        /// <summary>
        /// One tray icon per sensor the user added; each shows the sensor's value.
        /// </summary>
        public ObservableCollection<TrayIconViewModel> TrayIcons { get; } = new ObservableCollection<TrayIconViewModel>();

        /// <summary>
        /// The temperatures that can get a tray icon.
        /// </summary>
        public IEnumerable<TemperatureSensorViewModel> TemperatureSensors => _temperatureSensors;

        /// <summary>
        /// The fan speeds that can get a tray icon.
        /// </summary>
        public IEnumerable<ISensorSourceViewModel> SpeedSensors => _mainWindowViewModel.FanSensors?.OfType<ISensorSourceViewModel>() ?? Enumerable.Empty<ISensorSourceViewModel>();

        /// <summary>
        /// Adds a tray icon for the sensor passed as parameter, unless it has one.
        /// </summary>
        public ICommand AddTrayIconCommand { get; }

        public ICommand RemoveTrayIconCommand { get; }

        public bool Fahrenheit
        {
            get => _fahrenheit;
            set => SetPropertyAndDo(ref _fahrenheit, value, () => _temperatureUnit.SetUnit(value ? TemperatureUnit.Fahrenheit : TemperatureUnit.Celcius));
        }

        /// <summary>
        /// The unit temperatures are shown in; follows Fahrenheit.
        /// </summary>
        public ITemperatureUnitProvider TemperatureUnitProvider => _temperatureUnit;

        /// <summary>
        /// Takes the display settings of a loaded configuration. A missing section keeps the current
        /// settings. Returns one message per tray icon whose sensor is not there.
        /// </summary>
        public List<string> Restore(SerializableMainWindow state)
        {
            var errors = new List<string>();

            if (state == null)
            {
                return errors;
            }

            HorizontalUIOrientation = state.HorizontalUIOrientation;
            ShowHiddenCards = state.ShowHiddenCards;
            HideCalibration = state.HideCalibration;
            HideFanSpeedCards = state.HideFanSpeedCards;
            Fahrenheit = state.Fahrenheit;
            SyncTrayIconColorWithWindows = state.SyncTrayIconColorWithWindows;
            SelectedTrayIconColor = state.TrayIconColor ?? TrayIconViewModel.DEFAULT_COLOR;

            // A colour that was never saved reads as transparent black: the current one is kept.
            if (state.PrimaryColor != default)
            {
                _primaryColor = state.PrimaryColor;
            }

            if (state.SecondaryColor != default)
            {
                _secondaryColor = state.SecondaryColor;
            }

            _selectedBaseTheme = state.SelectedTheme;
            _syncThemeWithWindows = state.SyncThemeWithWindows;
            RaisePropertyChanged(nameof(PrimaryColor));
            RaisePropertyChanged(nameof(SecondaryColor));
            RaisePropertyChanged(nameof(SelectedBaseTheme));
            RaisePropertyChanged(nameof(SyncThemeWithWindows));
            SyncThemeFromWindows();
            ApplyTheme();

            var sensors = GetTrayIconSensors().ToArray();
            TrayIcons.Clear();

            foreach (var trayIcon in state.TrayIcons ?? Enumerable.Empty<TrayIconSettings>())
            {
                var identifier = trayIcon?.SensorId?.Identifier;
                if (string.IsNullOrEmpty(identifier))
                {
                    continue;
                }

                var sensor = sensors.FirstOrDefault(x => x.Identifier == identifier);
                if (sensor == null)
                {
                    errors.Add($"{TrayIconsPage.MissingTrayIconSensor}: {identifier}");
                    continue;
                }

                TrayIcons.Add(new TrayIconViewModel(_context, sensor, trayIcon.Color ?? default));
            }

            return errors;
        }

        public void Dispose()
        {
            _uiSettings.ColorValuesChanged -= UISettings_ColorValuesChanged;
            _cacheRegistration.Dispose();
        }

        private IEnumerable<ISensorSourceViewModel> GetTrayIconSensors()
            => (_mainWindowViewModel.TempSensors ?? Enumerable.Empty<ISensorSourceViewModel>()).Concat(SpeedSensors);

        private void AddTrayIcon(ISensorSourceViewModel sensor)
        {
            if (TrayIcons.Any(x => x.Sensor.Identifier == sensor.Identifier))
            {
                return;
            }

            TrayIcons.Add(new TrayIconViewModel(_context, sensor));
        }

        private void RestoreCache()
        {
            if (!_state.TryLoadFromCache(CACHE_KEY, out SerializableCache cache) || cache == null)
            {
                _cache = new SerializableCache();
                return;
            }

            _cache = cache;
            // A window never placed reads as zero size: the defaults are kept.
            if (cache.Width > 0 && cache.Height > 0)
            {
                _top = cache.Top;
                _left = cache.Left;
                _width = cache.Width;
                _height = cache.Height;
            }

            _windowState = cache.WindowState;
            _leftDrawerOpen = cache.LeftDrawerOpen;
            _firstLaunch = cache.FirstLaunch;
            _startMinimized = cache.StartMinimized;
            _disableDonationPopup = cache.DisableDonationPopup;
            _popupShownDateTime = cache.PopupShownDateTime;

            CultureSymbol = cache.CultureSymbol;
            SelectedFont = cache.FontFamily;
        }

        /// <summary>
        /// Entries this view model does not show (e.g. DisablePawnIoPopup) are written back as they
        /// were read.
        /// </summary>
        private object SerializeCache()
        {
            return new SerializableCache
            {
                Top = Top,
                Left = Left,
                Width = Width,
                Height = Height,
                WindowState = WindowState,
                LeftDrawerOpen = LeftDrawerOpen,
                FirstLaunch = FirstLaunch,
                StartMinimized = StartMinimized,
                DisableDonationPopup = DisableDonationPopup,
                PopupShownDateTime = PopupShownDateTime,
                CultureSymbol = CultureSymbol,
                FontFamily = SelectedFont,
                DisablePawnIoPopup = _cache.DisablePawnIoPopup,
            };
        }

        private static IReadOnlyList<string> GetAvailableCultures()
        {
            // The default strings are in <X>.json, each other language in <X>.<culture>.json.
            const string prefix = "FanControl.Resources.FanControl.i18n.Common.Common.";
            var others = typeof(Resources.Common).Assembly.GetManifestResourceNames()
                .Where(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && x.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Substring(prefix.Length, x.Length - prefix.Length - ".json".Length))
                .Where(x => x.Length > 0);

            return new[] { Resources.JsonResourceManager.DEFAULT_CULTURE }.Concat(others).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// The resource classes read the UI culture when their own Culture is not set.
        /// </summary>
        private static void ApplyCulture(string cultureSymbol)
        {
            if (string.IsNullOrEmpty(cultureSymbol))
            {
                return;
            }

            try
            {
                var culture = CultureInfo.GetCultureInfo(cultureSymbol);
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
            }
        }

        private static void ApplyFont(string fontFamily)
        {
            if (string.IsNullOrEmpty(fontFamily) || Application.Current == null)
            {
                return;
            }

            Application.Current.Resources["GlobalFontFamily"] = new FontFamily(fontFamily);
        }

        private void UISettings_ColorValuesChanged(Windows.UI.ViewManagement.UISettings sender, object args)
        {
            _ = BeginInvoke(SyncThemeFromWindows);
        }

        private void SyncThemeFromWindows()
        {
            if (!SyncThemeWithWindows)
            {
                return;
            }

            var background = _uiSettings.GetColorValue(Windows.UI.ViewManagement.UIColorType.Background);
            SelectedBaseTheme = Color.FromRgb(background.R, background.G, background.B).IsDarkColor() ? BaseTheme.Dark : BaseTheme.Light;
        }

        private void ApplyTheme()
        {
            if (Application.Current == null)
            {
                return;
            }

            _paletteHelper.ChangeBaseTheme(SelectedBaseTheme);
            _paletteHelper.ChangePrimaryColor(PrimaryColor);
            _paletteHelper.ChangeSecondaryColor(SecondaryColor);
            _paletteHelper.ChangeBackgroundColor(PrimaryColor, SelectedBaseTheme == BaseTheme.Dark);
        }
    }
}
