using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using FanControl.Domain.Interfaces;

namespace FanControl.MVVM;

/// <summary>
/// Keeps an observable collection of view models in step with an ordered domain collection: one view model per
/// domain object, in the same order. The view models are made by the factory; a removed one is disposed if it is
/// IDisposable. Changes are applied on the UI thread.
/// </summary>
public class CollectionSynchronizer<TDomain, TViewModel> : IDisposable
{
    private readonly IReadOnlyOrderedCollection<TDomain> _source;
    private readonly ObservableCollection<TViewModel> _target;
    private readonly Func<TDomain, TViewModel> _factory;
    private readonly IEqualityComparer<TDomain> _comparer;
    /// <summary>
    /// The domain objects behind the target's items, index for index, so a removed object is found by its id.
    /// </summary>
    private readonly List<TDomain> _domainItems = new List<TDomain>();

    public CollectionSynchronizer(IReadOnlyOrderedCollection<TDomain> source, ObservableCollection<TViewModel> target, Func<TDomain, TViewModel> factory, IEqualityComparer<TDomain> comparer)
    {
        _source = source;
        _target = target;
        _factory = factory;
        _comparer = comparer ?? EqualityComparer<TDomain>.Default;

        _source.CollectionChanged += Source_CollectionChanged;

        // The objects already in the source are replayed as one AddRange.
        Source_CollectionChanged(OrderedCollectionChangedEventArgs.AddRange(_source.ToArray(), 0));
    }

    private void Source_CollectionChanged(OrderedCollectionChangedEventArgs args)
    {
        // The target is bound to the UI, so it is only changed on the UI thread.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
            Apply(args);
        else
            dispatcher.Invoke(() => Apply(args));
    }

    private void Apply(OrderedCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case OrderedCollectionChangeAction.Add:
                Insert(args.NewIndex, (TDomain)args.Item);
                break;
            case OrderedCollectionChangeAction.AddRange:
                {
                    var index = args.NewIndex;
                    foreach (var item in ((IEnumerable)args.Item).Cast<TDomain>().ToArray())
                    {
                        Insert(index, item);
                        // An index past the end appends, so the following items keep their order.
                        if (index >= 0)
                            index++;
                    }
                }
                break;
            case OrderedCollectionChangeAction.Remove:
                {
                    // The object is looked up by its id; the old index is the fallback.
                    var index = _domainItems.FindIndex(x => _comparer.Equals(x, (TDomain)args.Item));
                    if (index < 0)
                        index = args.OldIndex;

                    if (index >= 0 && index < _target.Count)
                        RemoveAt(index);
                }
                break;
            case OrderedCollectionChangeAction.Move:
                if (args.OldIndex >= 0 && args.OldIndex < _target.Count && args.NewIndex >= 0 && args.NewIndex < _target.Count)
                {
                    var domainItem = _domainItems[args.OldIndex];
                    _domainItems.RemoveAt(args.OldIndex);
                    _domainItems.Insert(args.NewIndex, domainItem);
                    _target.Move(args.OldIndex, args.NewIndex);
                }
                break;
            case OrderedCollectionChangeAction.Reset:
                while (_target.Count > 0)
                {
                    RemoveAt(_target.Count - 1);
                }
                break;
        }
    }

    private void Insert(int index, TDomain domainItem)
    {
        var viewModel = _factory(domainItem);

        if (index >= 0 && index < _target.Count)
        {
            _domainItems.Insert(index, domainItem);
            _target.Insert(index, viewModel);
        }
        else
        {
            _domainItems.Add(domainItem);
            _target.Add(viewModel);
        }
    }

    private void RemoveAt(int index)
    {
        var viewModel = _target[index];
        _domainItems.RemoveAt(index);
        _target.RemoveAt(index);
        (viewModel as IDisposable)?.Dispose();
    }

    /// <summary>
    /// Only unsubscribes; the view models left in the target belong to its owner.
    /// </summary>
    public void Dispose()
    {
        _source.CollectionChanged -= Source_CollectionChanged;
    }
}
