/*
 * Base classes that package a subclass's Execute and CanExecute as an AsyncCommand. AsCommand
 * builds a new command on each call and passes the optional exception handler through.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FanControl.MVVM;

public abstract class AsyncCommandBuilder
{
    public ICommand AsCommand(Func<Exception, Task>? exceptionHandler = null)
        => new AsyncCommand(Execute, CanExecute, exceptionHandler);
    protected abstract Task Execute();
    protected virtual bool CanExecute() => true;
}

public abstract class AsyncCommandBuilder<T>
{
    public ICommand AsCommand(Func<Exception, Task>? exceptionHandler = null)
        => new AsyncCommand<T>(Execute, CanExecute, exceptionHandler);
    protected abstract Task Execute(T item);
    protected virtual bool CanExecute(T item) => true;
}
