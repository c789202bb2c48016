/*
 * ICommand implementations that run an asynchronous delegate, optionally gated by a can-execute
 * check and with an optional exception handler. Execute is async void, so the caller does not
 * await it. Exceptions from the delegate go to the handler when one is given; otherwise they are
 * rethrown out of the async void method.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FanControl.MVVM;

public class AsyncCommand<T> : ICommand
{
    private readonly Func<T, Task> _function;
    private readonly Func<T, bool>? _canExecute;
    private readonly Func<Exception, Task>? _exceptionHandler;
    /// <summary>
    /// Remembers the last can-execute result computed for a real T argument, so a later query with
    /// a null parameter reuses it. It stays null, which reads as true, until such a call.
    /// </summary>
    private bool? _lastCanExecuteWithT;

    public AsyncCommand(Func<T, Task> function, Func<T, bool>? canExecute = null, Func<Exception, Task>? exceptionHandler = null)
    {
        _function = function;
        _canExecute = canExecute;
        _exceptionHandler = exceptionHandler;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter)
    {
        if (parameter is T item)
        {
            // With no predicate the item counts as executable. For example, a predicate returning
            // false caches false and returns false.
            _lastCanExecuteWithT = _canExecute?.Invoke(item) ?? true;
            return _lastCanExecuteWithT ?? true;
        }
        else if (parameter is null)
        {
            return _lastCanExecuteWithT ?? true;
        }

        // A non-null argument of another type is never executable.
        return false;
    }

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, new EventArgs());
    }

    public async void Execute(object? parameter)
    {
        try
        {
            // A null argument or one of another type skips the delegate entirely.
            if (parameter is T item)
            {
                await _function.Invoke(item);
            }
        }
        catch (Exception e)
        {
            if (_exceptionHandler != null)
            {
                await _exceptionHandler(e);
            }
            else
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}

/// <summary>
/// Parameterless variant: the command parameter is ignored by both CanExecute and Execute.
/// </summary>
public class AsyncCommand : ICommand
{
    private readonly Func<Task> _action;
    private readonly Func<bool>? _canExecute;
    private readonly Func<Exception, Task>? _exceptionHandler;

    public AsyncCommand(Func<Task> action, Func<bool>? canExecute = null, Func<Exception, Task>? exceptionHandler = null)
    {
        _action = action;
        _canExecute = canExecute;
        _exceptionHandler = exceptionHandler;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter)
    {
        return _canExecute?.Invoke() ?? true;
    }

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, new EventArgs());
    }

    public async void Execute(object? parameter)
    {
        try
        {
            await _action.Invoke();
        }
        catch (Exception e)
        {
            if (_exceptionHandler != null)
            {
                await _exceptionHandler(e);
            }
            else
            {
                throw;
            }
        }
    }
}
