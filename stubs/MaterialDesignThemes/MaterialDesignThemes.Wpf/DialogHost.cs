// Stand-in for MaterialDesignThemes.Wpf's DialogHost, which no registry serves here. A ContentControl that shows its
// Content and, while IsOpen, a dialog (DialogContent) centred over it on a dimmed cover that takes the mouse (the
// template is in Themes/Generic.xaml). Dialogs are opened and closed by the host's Identifier through the static
// Show/Close, or closed from inside by CloseDialogCommand; Show's task completes when the dialog closes. Only the
// members the program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    [TemplatePart(Name = DialogContentPartName, Type = typeof(ContentPresenter))]
    public class DialogHost : ContentControl
    {
        private const string DialogContentPartName = "PART_DialogContent";

        /// <summary>The hosts that are in a loaded visual tree, the ones Show and Close can find.</summary>
        private static readonly List<DialogHost> LoadedHosts = new List<DialogHost>();

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DialogHost)d).OnIsOpenChanged((bool)e.NewValue)));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        /// <summary>
        /// Closes the dialog of the nearest host (up the tree from the command's source) that has one open.
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        private TaskCompletionSource<object?>? _session;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand,
                (_, _) => SetCurrentValue(IsOpenProperty, false),
                (_, e) => e.CanExecute = IsOpen));
            Loaded += (_, _) =>
            {
                if (!LoadedHosts.Contains(this))
                    LoadedHosts.Add(this);
            };
            Unloaded += (_, _) =>
            {
                LoadedHosts.Remove(this);
                // A host that leaves the tree (e.g. inside a dialog that closed) ends its own dialog too.
                SetCurrentValue(IsOpenProperty, false);
            };
        }

        /// <summary>The name Show and Close look the host up by (compared with Equals).</summary>
        public object? Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>What the open dialog shows.</summary>
        public object? DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Shows <paramref name="content"/> as the dialog of the loaded host whose Identifier equals
        /// <paramref name="dialogIdentifier"/>. Call on the UI thread. The task completes (with null) when the dialog
        /// is closed. Throws InvalidOperationException when no such host is loaded or its dialog is already open.
        /// </summary>
        public static Task<object?> Show(object content, object dialogIdentifier)
        {
            if (content is null)
                throw new ArgumentNullException(nameof(content));

            return Find(dialogIdentifier).Open(content);
        }

        /// <summary>Closes the dialog of the host named <paramref name="dialogIdentifier"/>; nothing happens when none is open.</summary>
        public static void Close(object dialogIdentifier)
        {
            Find(dialogIdentifier).SetCurrentValue(IsOpenProperty, false);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (IsOpen)
                FocusDialog();
        }

        private static DialogHost Find(object dialogIdentifier)
        {
            var hosts = LoadedHosts.Where(h => Equals(h.Identifier, dialogIdentifier)).ToList();
            if (hosts.Count == 0)
                throw new InvalidOperationException($"No loaded DialogHost has the Identifier \"{dialogIdentifier}\".");
            if (hosts.Count > 1)
                throw new InvalidOperationException($"More than one loaded DialogHost has the Identifier \"{dialogIdentifier}\".");
            return hosts[0];
        }

        private Task<object?> Open(object content)
        {
            VerifyAccess();
            if (IsOpen)
                throw new InvalidOperationException($"The DialogHost \"{Identifier}\" already shows a dialog.");

            var session = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _session = session;
            SetCurrentValue(DialogContentProperty, content);
            SetCurrentValue(IsOpenProperty, true);
            return session.Task;
        }

        private void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                FocusDialog();
                return;
            }

            var session = _session;
            _session = null;
            if (session != null)
                SetCurrentValue(DialogContentProperty, null);
            session?.TrySetResult(null);
        }

        private void FocusDialog()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (IsOpen && GetTemplateChild(DialogContentPartName) is UIElement dialog)
                    dialog.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }));
        }
    }
}
