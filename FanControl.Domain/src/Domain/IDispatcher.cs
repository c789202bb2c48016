using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace FanControl.Domain
{
    /// <summary>
    /// Runs work on the UI thread. The program's application context implements it over the WPF dispatcher; view models
    /// take it instead of reaching for Application.Current.
    /// </summary>
    public interface IDispatcher
    {
        void Invoke(Action action);

        T Invoke<T>(Func<T> func);

        DispatcherOperation BeginInvoke(Action action);

        DispatcherOperation<Task> InvokeAsync(Func<Task> action);
    }
}
