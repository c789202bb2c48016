/*
 * Base class that turns a subclass's Execute and CanExecute into a new synchronous Command on each
 * AsCommand call.
 */
using System.Windows.Input;

namespace FanControl.MVVM;

public abstract class CommandBuilder
{
    public ICommand AsCommand() => new Command(Execute, CanExecute);
    protected abstract void Execute();
    protected virtual bool CanExecute() => true;
}
