// Stand-in for WPF's PresentationFramework (System.Windows.Application), for runs under Mono only. Mono has no
// PresentationFramework, and FanControl.Domain names Application.Current (ApplicationClock, ViewModel), so Mono
// cannot compile those methods without an assembly of this name beside the program. Here no WPF application ever
// runs: Current is always null. The WPF program compiles against the real reference assemblies and never uses this.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        /// <summary>Private so that no instance exists and Current stays null.</summary>
        private Application() { }

        public static Application Current => null;

        public Dispatcher Dispatcher => Dispatcher.CurrentDispatcher;
    }
}
