/*
 * Synchronous ICommand wrappers over delegates. Neither raises CanExecuteChanged by itself, so the
 * owner calls RaiseCanExecuteChanged when the predicate's answer may have changed.
 */
using System;
using System.Windows.Input;

namespace FanControl.MVVM;

public class Command : ICommand
{
    private readonly Action<object?> _action;
    private readonly Func<bool>? _canExecute;

    public Command(Action action, Func<bool>? canExecute = null)
    {
        // Wraps the parameterless action so Execute can pass the command parameter through and
        // have it discarded.
        _action = _ => action();
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, new EventArgs());

    public bool CanExecute(object? parameter)
    {
        return _canExecute?.Invoke() ?? true;
    }

    public void Execute(object? parameter)
    {
        _action(parameter);
    }
}

public class Command<T> : ICommand
{
    private readonly Action<T> _action;
    private readonly Func<bool>? _canExecute;

    public Command(Action<T> action, Func<bool>? canExecute = null)
    {
        _action = action;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, new EventArgs());

    public bool CanExecute(object? parameter)
    {
        // The predicate ignores the argument, and only its type is checked, so null or a value of
        // another type reports false.
        if (parameter is T)
        {
            return _canExecute?.Invoke() ?? true;
        }

        return false;
    }

    public void Execute(object? parameter)
    {
        // A null argument or one of another type does nothing, matching CanExecute returning false
        // for it.
        if (parameter is T item)
        {
            _action(item);
        }
    }
}
