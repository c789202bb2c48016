/*
 * Base for view models: raises PropertyChanged for the calling member and offers setters that
 * assign only when the value changes. Variants run a follow-up action, pass the old and new
 * values, or validate first. Dispatch helpers use the injected dispatcher when one was given,
 * otherwise the current Application's dispatcher.
 */
using System;

using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

using FanControl.Domain;

namespace FanControl.MVVM
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Null with the parameterless constructor, which makes BeginInvoke and InvokeAsync fall
        /// back to Application.Current.
        /// </summary>
        private readonly IDispatcher? _dispatcher;

        public ViewModel()
        {
        }

        /// <summary>
        /// BeginInvoke and InvokeAsync then run on <paramref name="dispatcher"/> instead of the current Application's.
        /// </summary>
        public ViewModel(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        protected delegate void OnChanged<T>(T oldValue, T newValue);

        /// <summary>
        /// Sets property via supplied delegate if value doesn't equal passed object. Calls <see cref="MVVM.ViewModel.RaisePropertyChanged"/>
        /// </summary>
        /// <typeparam name="T">Type of argument accepted by property</typeparam>
        /// <param name="setProperty">Property to set (as a lambda)</param>
        /// <param name="value">Value given to property</param>
        /// <param name="memberName">[Optional] Name of the property that provides this functionality. If not provided, the caller name is used</param>
        /// <returns>Boolean indicating success of operation</returns>
        protected bool SetProperty<T>(Action<T> setProperty, T value, [CallerMemberName] string memberName = "")
        {
            if (!Equals(setProperty, value))
            {
                setProperty(value);
                RaisePropertyChanged(memberName);
                return true;
            }

            return false;
        }

        protected bool SetProperty<T>(ref T property, T value, [CallerMemberName] string memberName = "")
        {
            // This uses object.Equals, so null to null counts as no change. For example, setting 5
            // when the field is already 5 returns false and raises nothing.
            if (!Equals(property, value))
            {
                property = value;
                RaisePropertyChanged(memberName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The action runs only when the value actually changed, after PropertyChanged was raised.
        /// </summary>
        protected bool SetPropertyAndDo<T>(ref T property, T value, Action action, [CallerMemberName] string memberName = "")
        {
            var result = SetProperty(ref property, value, memberName);
            if (result)
            {
                action();
            }
            return result;
        }

        protected bool SetPropertyAndDo<T>(ref T property, T value, Action<T> onChanged, [CallerMemberName] string memberName = "")
        {
            var result = SetProperty(ref property, value, memberName);
            if (result)
            {
                onChanged(value);
            }
            return result;
        }

        protected bool SetPropertyAndDo<T>(ref T property, T value, OnChanged<T> onChanged, [CallerMemberName] string memberName = "")
        {
            // Captured before SetProperty overwrites the ref, so the callback receives the
            // previous value.
            var oldVal = property;
            var result = SetProperty(ref property, value, memberName);
            if (result)
            {
                onChanged(oldVal, value);
            }
            return result;
        }

        protected bool ValidateAndSetProperty<T>(Func<T, bool> validation, ref T property, T value, Action<T>? onError = null, [CallerMemberName] string memberName = "")
        {
            if (validation(value))
            {
                return SetProperty(ref property, value, memberName);
            }
            else
            {
                // On rejection the field keeps its old value. The deferred PropertyChanged lets
                // bound views re-read that unchanged value.
                _ = BeginInvoke(() => RaisePropertyChanged(memberName));
                onError?.Invoke(value);
                return false;
            }
        }

        protected bool SetPropertyValidateAndDo<T>(ref T property, T value, Func<T, bool> validation, Action @do, Action<T>? onError = null, [CallerMemberName] string memberName = "")
        {
            // @do runs only when validation passed and the value actually changed.
            var result = ValidateAndSetProperty(validation, ref property, value, onError, memberName);
            if (result)
            {
                @do();
            }
            return result;
        }

        protected void RaisePropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }

        protected DispatcherOperation BeginInvoke(Action action)
        {
            // With no injected dispatcher and no current Application, the result is null.
            return _dispatcher != null ? _dispatcher.BeginInvoke(action) : Application.Current?.Dispatcher.BeginInvoke(action);
        }

        protected DispatcherOperation<Task> InvokeAsync(Func<Task> action)
        {
            return _dispatcher != null ? _dispatcher.InvokeAsync(action) : Application.Current?.Dispatcher.InvokeAsync(action);
        }
    }
}
