/*
 * Puts a notify icon in the system tray. Without a view model it shows the plain app icon. With
 * one it shows a sensor icon whose text and colour come from a TrayIconViewModel. The constructor
 * subscribes to the view model, its sensor, the icon factory and the application state, and each
 * event re-renders the icon, the tooltip or the configurations submenu. Dispose removes those same
 * subscriptions. The context menu always holds Open, Configurations and Exit at indices 0, 1 and
 * 2, and the submenu and cleanup code rely on those positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using FanControl.Domain;
using FanControl.ViewModels;

namespace FanControl.Views
{
    public class TrayIcon : IDisposable
    {
        /// <summary>
        /// Left-click queues this through BeginInvoke, while the Open item calls it directly.
        /// </summary>
        private readonly Action _show;
        private readonly Func<Task> _exitDelegate;
        private readonly IconFactory _iconFactory;
        private readonly TrayIconViewModel _vm;
        private readonly IApplicationState _state;
        private readonly IApplicationContext _applicationContext;
        private readonly Win32NotifyIcon _notifyIcon;
        /// <summary>
        /// Set only through UpdateText(string), and null until then; every tooltip starts with it.
        /// </summary>
        private string _title;

        public TrayIcon(
            TrayIconViewModel vm,
            IApplicationState state,
            IApplicationContext applicationContext,
            Action show,
            Func<Task> exitDelegate,
            IconFactory iconFactory,
            ILogger logger)
        {
            _show = show;
            _exitDelegate = exitDelegate;
            _iconFactory = iconFactory;
            _vm = vm;
            _state = state;
            _applicationContext = applicationContext;

            // Keep in mind icon name needs to be stable across renames
            var sensorId = _vm?.Sensor.Identifier;
            // Without a view model, a null identifier is passed on.
            _notifyIcon = new Win32NotifyIcon(TrayIconFormatting.CreateStableId(sensorId), logger);
            _notifyIcon.MouseUp += NotifyIcon_MouseUp;
            _notifyIcon.Visible = true;
            _iconFactory.ColorChanged += UpdateIcon;

            // The icon is rendered once here, because the ColorChanged and PropertyChanged
            // handlers react only to later changes.
            UpdateIcon();

            ContextMenu contextMenu = CreateContextMenu();
            // The menu must exist, with its Configurations item at index 1, before the submenu can
            // be filled.
            UpdateConfigMenu(contextMenu);
            _notifyIcon.ContextMenu = contextMenu;

            if (vm != null)
            {
                vm.PropertyChanged += PropertyChanged;
                vm.Sensor.PropertyChanged += PropertyChanged;
            }

            _state.AvailableConfigsChanged += State_AvailableConfigsChanged;
            _state.CurrentConfigFileNameChanged += State_CurrentApplicationStateFileNameChanged;
        }

        /// <summary>
        /// The font is a resource reference, so the menu follows later changes to GlobalFontFamily.
        /// The item order here is what the index lookups elsewhere depend on.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.SetResourceReference(Control.FontFamilyProperty, "GlobalFontFamily");

            MenuItem openItem = new MenuItem()
            {
                Header = Resources.Common.Open
            };
            openItem.Click += NotifyIcon_Open;

            MenuItem configsMenu = new MenuItem()
            {
                Header = Resources.Common.Configurations
            };

            MenuItem exitItem = new MenuItem()
            {
                Header = Resources.Common.Exit
            };

            exitItem.Click += NotifyIcon_Exit;

            contextMenu.Items.Add(openItem);
            contextMenu.Items.Add(configsMenu);
            contextMenu.Items.Add(exitItem);
            return contextMenu;
        }

        /// <summary>
        /// Compares by reference, so a different view model with equal contents does not count as
        /// the same.
        /// </summary>
        public bool HasSameViewModel(TrayIconViewModel vm)
        {
            return ReferenceEquals(vm, _vm);
        }

        private void UpdateIcon()
        {
            if (_vm == null)
            {
                _notifyIcon.Icon = _iconFactory.GetAppIcon();
            }
            else
            {
                // The icon text is derived from the sensor's display name and drawn in the view
                // model's colour.
                var text = TrayIconFormatting.GetIconTextFromDisplayName(_vm.Sensor.DisplayName);
                _notifyIcon.Icon = _iconFactory.GetIcon(text, _vm.Color.ToDrawingColor());
            }
        }

        private void State_CurrentApplicationStateFileNameChanged(string obj)
        {
            // Both state events ignore their argument and rebuild the submenu from the state's
            // current list and current file name.
            UpdateConfigMenu(_notifyIcon.ContextMenu);
        }

        private void State_AvailableConfigsChanged(IEnumerable<string> obj)
        {
            UpdateConfigMenu(_notifyIcon.ContextMenu);
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model and its sensor both route here. A DisplayName change from either
            // refreshes the icon and the tooltip, Color re-renders only the icon, and any other
            // property is ignored.
            switch (e.PropertyName)
            {
                case "DisplayName":
                    UpdateIcon();
                    UpdateText();
                    break;
                case "Color":
                    UpdateIcon();
                    break;
            }
        }

        private void UpdateText()
        {
            // With a view model the tooltip has two lines: the title, then the view model's text.
            var text = _vm == null
                       ? _title
                       : (_title + Environment.NewLine + _vm.GetText());

            TrayIconFormatting.SetNotifyIconText(_notifyIcon, text);
        }

        public void UpdateText(string title)
        {
            _title = title;
            UpdateText();
        }

        private void UpdateConfigMenu(ContextMenu contextMenu)
        {
            // The config list is read before the menu work, which runs inside the application
            // context's Invoke.
            var configs = _state.GetAvailableConfigs();

            _applicationContext.Invoke(() =>
            {
                MenuItem configsMenu = contextMenu.Items[1] as MenuItem;
                // Handlers are detached before Clear, so removed items keep no reference to this
                // instance.
                foreach (MenuItem item in configsMenu.Items.OfType<MenuItem>())
                {
                    item.Click -= MenuItem_Click;
                }

                configsMenu.Items.Clear();
                foreach (var configName in configs)
                {
                    // The current config gets a check mark in a fixed 18-unit column, so names
                    // line up whether checked or not.
                    var isCurrent = configName == _state.CurrentConfigFileName;
                    var stackPanel = new StackPanel()
                    {
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            new TextBlock()
                            {
                                Width = 18,
                                Text = isCurrent ? "✓" : string.Empty,
                                TextAlignment = TextAlignment.Left
                            },
                            new TextBlock()
                            {
                                Text = configName
                            }
                        }
                    };

                    // The config name is stored in Tag, which MenuItem_Click reads back to load
                    // it.
                    var item = new MenuItem()
                    {
                        Header = stackPanel,
                        Tag = configName
                    };

                    configsMenu.Items.Add(item);
                    item.Click += MenuItem_Click;
                }
            });
        }

        public bool Visible
        {
            get => _notifyIcon.Visible;
            set => _notifyIcon.Visible = value;
        }

        public void Dispose()
        {
            if (_vm != null)
            {
                _vm.PropertyChanged -= PropertyChanged;
                _vm.Sensor.PropertyChanged -= PropertyChanged;
            }

            // The menu handlers are detached while the icon still holds the menu, before the icon
            // itself is hidden and disposed.
            DisposeContextMenu(_notifyIcon.ContextMenu);

            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _state.AvailableConfigsChanged -= State_AvailableConfigsChanged;
            _state.CurrentConfigFileNameChanged -= State_CurrentApplicationStateFileNameChanged;
            _iconFactory.ColorChanged -= UpdateIcon;
        }

        private void DisposeContextMenu(ContextMenu contextMenu)
        {
            (contextMenu.Items[0] as MenuItem).Click -= NotifyIcon_Open;
            (contextMenu.Items[2] as MenuItem).Click -= NotifyIcon_Exit;

            foreach (MenuItem item in (contextMenu.Items[1] as MenuItem).Items.OfType<MenuItem>())
            {
                item.Click -= MenuItem_Click;
            }
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            var target = sender as MenuItem;
            if (target != null)
            {
                // Items without a string Tag are ignored.
                var config = target.Tag as string;
                if (config != null)
                {
                    _state.Load(config);
                }
            }
        }

        private void NotifyIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button release opens the window. The show action is queued with
            // BeginInvoke rather than run inline.
            if (e.ChangedButton == MouseButton.Left && sender is Win32NotifyIcon)
            {
                _applicationContext.BeginInvoke(_show);
            }
        }

        private void NotifyIcon_Open(object sender, EventArgs e)
        {
            _show.Invoke();
        }

        private void NotifyIcon_Exit(object sender, EventArgs e)
        {
            _exitDelegate.Invoke();
        }

        internal void RefreshContextMenu()
        {
            // The old menu's handlers are removed first. The new menu reads the Open,
            // Configurations and Exit headers from the resources again and refills the submenu
            // from the current state.
            DisposeContextMenu(_notifyIcon.ContextMenu);

            _notifyIcon.ContextMenu = CreateContextMenu();
            UpdateConfigMenu(_notifyIcon.ContextMenu);
        }
    }
}
