/*
 * Runs subscribed callbacks on each tick of a System.Timers.Timer, with ticks, Start, Stop,
 * Subscribe and Unsubscribe all serialized through one lock object. A tick waits at most one
 * interval for the lock and is skipped if it cannot get it, so slow callbacks do not let ticks
 * pile up. An exception from a callback ends that tick's remaining callbacks and is rethrown on
 * the WPF dispatcher with its original stack trace. Hold stops the clock and hands Start to the
 * Disposable it returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Timers;
using System.Windows;

namespace FanControl.Domain
{
    public class ApplicationClock : IApplicationClock
    {
        private readonly Timer _timer;
        private readonly TimeSpan _interval;
        private readonly object _lock = new object();

        private List<Action> _actions = new List<Action>();

        public ApplicationClock(TimeSpan interval)
        {
            // The timer gets the interval in milliseconds, so one second becomes 1000, and it does
            // not run until Start is called.
            _timer = new Timer(interval.TotalMilliseconds);
            _timer.Elapsed += OnTimer;
            _interval = interval;
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
            _actions.Clear();
        }

        public IDisposable Hold()
        {
            Stop();
            return new Disposable(Start);
        }

        public bool Enabled => _timer.Enabled;
        public event Action EnabledChanged;

        public void Start()
        {
            lock (_lock)
            {
                _timer.Start();
                // EnabledChanged fires inside the lock on every call, even when the timer was
                // already running, so handlers run while ticks are blocked.
                EnabledChanged?.Invoke();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _timer.Stop();
                EnabledChanged?.Invoke();
            }
        }

        public void Subscribe(Action action)
        {
            lock (_lock)
            {
                _actions.Add(action);
            }
        }

        public void Unsubscribe(Action action)
        {
            lock (_lock)
            {
                _actions.Remove(action);
            }
        }

        private void OnTimer(object sender, ElapsedEventArgs e)
        {
            var isLocked = false;
            try
            {
                // Waits up to one interval. With a one-second interval, a callback or Subscribe
                // call holding the lock for over a second makes this tick return without running
                // anything.
                isLocked = System.Threading.Monitor.TryEnter(_lock, _interval);
                if (!isLocked)
                {
                    return;
                }

                DoActions();
            }

            finally
            {
                // Monitor.Exit throws if the lock was never taken, so it runs only after a
                // successful TryEnter.
                if (isLocked)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }
        private void DoActions()
        {
            try
            {
                // The list is enumerated while the lock is held. Callbacks must not call Subscribe
                // or Unsubscribe on this thread, because the lock lets them back in and List<T>
                // throws when changed during enumeration.
                foreach (var _action in _actions)
                {
                    _action();
                }
            }
            catch (Exception e)
            {
                var exDispatchInfo = ExceptionDispatchInfo.Capture(e);
                // Capture keeps the original stack, and BeginInvoke queues the rethrow on the UI
                // thread. When Application.Current is null the exception goes nowhere.
                Application.Current?.Dispatcher.BeginInvoke(new Action(exDispatchInfo.Throw));
            }
        }
    }
}
