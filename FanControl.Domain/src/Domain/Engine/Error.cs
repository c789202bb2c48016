/*
 * Pairs an error kind with the text arguments that name the failing item and reference.
 */
namespace FanControl.Domain.Engine
{
    public class Error
    {
        public Error(ErrorType type, params string[] args)
        {
            this.Type = type;
            this.Args = args;
        }

        public ErrorType Type { get; }
        public string[] Args { get; }
    }
}
