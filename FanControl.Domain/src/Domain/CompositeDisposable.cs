/*
 * Wraps cleanup work as IDisposable objects. Disposable runs a supplied action when disposed, and
 * CompositeDisposable collects disposables, given to its constructor, to Add or through the
 * DisposeWith extension, and disposes them in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public class Disposable : IDisposable
    {
        /// <summary>
        /// The action runs on every Dispose call, not just the first.
        /// </summary>
        private readonly Action _action;

        public Disposable(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            _action();
        }
    }

    public class CompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> _disposables;

        public CompositeDisposable(params IDisposable[] disposables)
        {
            _disposables = new List<IDisposable>(disposables);
        }

        public void Add(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        /// <summary>
        /// Each call disposes every entry again in insertion order, because the list is not cleared
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }
        }
    }

    public static class DisposableExtensions
    {
        /// <summary>
        /// Hands the object to the composite, which disposes it with the others, and returns it.
        /// </summary>
        public static T DisposeWith<T>(this T disposable, CompositeDisposable composite) where T : IDisposable
        {
            composite.Add(disposable);
            return disposable;
        }
    }
}
