// Stand-in for MaterialDesignThemes.Wpf's snackbar (ISnackbarMessageQueue, SnackbarMessageQueue, Snackbar), which no
// registry serves here. Messages are queued from any thread; a Snackbar bound to the queue shows them one at a time,
// each for the queue's duration or until clicked (the template is in Themes/Generic.xaml). Only the members the
// program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public interface ISnackbarMessageQueue
    {
        /// <summary>Queues a message, unless an equal one is already showing or waiting.</summary>
        void Enqueue(object content);

        /// <summary>Queues a message; with <paramref name="alwaysShow"/> it is queued even when an equal one is showing or waiting.</summary>
        void Enqueue(object content, bool alwaysShow);
    }

    public class SnackbarMessageQueue : ISnackbarMessageQueue
    {
        private readonly object _lock = new object();
        private readonly Queue<object> _pending = new Queue<object>();
        private object? _showing;

        public SnackbarMessageQueue()
            : this(TimeSpan.FromSeconds(3))
        {
        }

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            MessageDuration = messageDuration;
        }

        internal TimeSpan MessageDuration { get; }

        /// <summary>Raised on the enqueuing thread after a message was queued.</summary>
        internal event EventHandler? MessageQueued;

        public void Enqueue(object content) => Enqueue(content, false);

        public void Enqueue(object content, bool alwaysShow)
        {
            if (content is null)
                throw new ArgumentNullException(nameof(content));

            lock (_lock)
            {
                if (!alwaysShow && (Equals(_showing, content) || _pending.Any(p => Equals(p, content))))
                    return;
                _pending.Enqueue(content);
            }

            MessageQueued?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Takes the next message and remembers it as the one showing.</summary>
        internal bool TryTakeNext(out object? content)
        {
            lock (_lock)
            {
                content = _pending.Count > 0 ? _pending.Dequeue() : null;
                _showing = content;
                return content != null;
            }
        }

        internal void Shown()
        {
            lock (_lock)
                _showing = null;
        }
    }

    /// <summary>Shows the messages of <see cref="MessageQueue"/> as its Content, one at a time; hidden while Content is null.</summary>
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) => ((Snackbar)d).OnMessageQueueChanged(
                (SnackbarMessageQueue?)e.OldValue, (SnackbarMessageQueue?)e.NewValue)));

        private readonly DispatcherTimer _timer;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            _timer.Tick += (_, _) => Dismiss();
        }

        public SnackbarMessageQueue? MessageQueue
        {
            get => (SnackbarMessageQueue?)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Content != null)
            {
                Dismiss();
                e.Handled = true;
            }
        }

        private void OnMessageQueueChanged(SnackbarMessageQueue? oldQueue, SnackbarMessageQueue? newQueue)
        {
            if (oldQueue != null)
                oldQueue.MessageQueued -= OnMessageQueued;
            _timer.Stop();
            SetCurrentValue(ContentProperty, null);
            oldQueue?.Shown();

            if (newQueue != null)
            {
                newQueue.MessageQueued += OnMessageQueued;
                ShowNext();
            }
        }

        private void OnMessageQueued(object? sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        private void ShowNext()
        {
            var queue = MessageQueue;
            if (queue == null || _timer.IsEnabled)
                return;

            if (queue.TryTakeNext(out var content))
            {
                SetCurrentValue(ContentProperty, content);
                _timer.Interval = queue.MessageDuration;
                _timer.Start();
            }
            else
            {
                SetCurrentValue(ContentProperty, null);
            }
        }

        private void Dismiss()
        {
            _timer.Stop();
            SetCurrentValue(ContentProperty, null);
            MessageQueue?.Shown();
            ShowNext();
        }
    }
}
