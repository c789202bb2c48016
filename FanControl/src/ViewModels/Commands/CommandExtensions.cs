/*
 * Lets a command run without an argument by passing null as its parameter.
 */
using System.Windows.Input;

namespace FanControl.ViewModels.Commands
{
    internal static class CommandExtensions
    {
        public static void Execute(this ICommand command) => command.Execute(null);
    }
}
