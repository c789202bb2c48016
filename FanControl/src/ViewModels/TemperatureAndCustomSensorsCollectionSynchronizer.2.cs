using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Allows for synchronizing two lists, specifically one with configurable sensors, and a view model observable collection, inserting a list of
    /// view models into another observable collection.
    /// </summary>
    public class TemperatureAndCustomSensorsCollectionSynchronizer<TViewModel> : IDisposable
        where TViewModel : ISensorSourceViewModel
    {
        /// <summary>
        /// Index in the target where items from the combined collection begin; it stays -1 until
        /// the first source change runs.
        /// </summary>
        private int _combinedStartIndex = -1;
        private readonly IReadOnlyOrderedCollection<IConfigurableSensor<ISensorConfig>> _source;
        private readonly ObservableCollection<TViewModel> _observableCollectionToCombine;
        private readonly ObservableCollection<TViewModel> _targetCollection;
        private readonly Func<IConfigurableSensor<ISensorConfig>, TViewModel> _viewModelFactory;
        private readonly IDispatcher _dispatcher;


        /// <param name="sourceCollection">A collection to copy sensors from, tracked by changes.</param>
        /// <param name="observableCollectionToCombine">
        /// A view model observable collection for sensors, any changes that happen to this collection should
        /// emit events, as they will be applied to the target collection.
        /// To achieve that the target collection should also then not have changes made to, or it will get out of sync.
        /// </param>
        /// <param name="destination">
        /// A view model observable collection for sensors, any changes that happen to the source collection
        /// or to the <paramref name="observableCollectionToCombine"/> observable collection will eventually be replicated here.
        /// </param>
        /// <param name="factory">Function delegate to create new view models from sensors.</param>
        public TemperatureAndCustomSensorsCollectionSynchronizer(
            IReadOnlyOrderedCollection<IConfigurableSensor<ISensorConfig>> sourceCollection,
            ObservableCollection<TViewModel> observableCollectionToCombine,
            ObservableCollection<TViewModel> destination,
            Func<IConfigurableSensor<ISensorConfig>, TViewModel> factory,
            IDispatcher dispatcher)
        {
            sourceCollection.CollectionChanged += Source_CollectionChanged;
            _source = sourceCollection;

            _observableCollectionToCombine = observableCollectionToCombine;
            _observableCollectionToCombine.CollectionChanged += ToCombine_CollectionChanged;

            _targetCollection = destination;
            _viewModelFactory = factory;
            _dispatcher = dispatcher;

            // Source sensors are replayed as one range starting at 0, so they land ahead of the
            // combined items added just below.
            Source_CollectionChanged(OrderedCollectionChangedEventArgs.AddRange(_source, 0));
            foreach (var item in observableCollectionToCombine)
            {
                destination.Add(item);
            }
        }

        private void Source_CollectionChanged(OrderedCollectionChangedEventArgs args)
        {
            // Every source change is marshalled through the dispatcher before it touches the
            // target collection.
            _dispatcher.Invoke(() => Dispatchler_CollectionChanged(args));
        }

        private void Dispatchler_CollectionChanged(OrderedCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case OrderedCollectionChangeAction.Add:
                    TViewModel viewModel = _viewModelFactory((IConfigurableSensor<ISensorConfig>)args.Item);
                    // An index outside the current target appends instead of throwing, so the new
                    // view model goes to the end.
                    if (args.NewIndex >= 0 && args.NewIndex < _targetCollection.Count)
                    {
                        _targetCollection.Insert(args.NewIndex, viewModel);
                    }
                    else
                    {
                        _targetCollection.Add(viewModel);
                    }
                    // Source items occupy the front of the target, so the boundary always equals
                    // the source count after a change.
                    _combinedStartIndex = _source.Count;
                    break;
                case OrderedCollectionChangeAction.Remove:
                    {
                        // An index outside the target is ignored instead of throwing, and nothing
                        // is removed or disposed.
                        if (args.OldIndex < 0 || args.OldIndex >= _targetCollection.Count)
                        {
                            break;
                        }

                        TViewModel item = _targetCollection[args.OldIndex];
                        _targetCollection.RemoveAt(args.OldIndex);
                        (item as IDisposable)?.Dispose();
                        _combinedStartIndex = _source.Count;
                        break;
                    }
                case OrderedCollectionChangeAction.Move:
                    {
                        if (args.OldIndex < 0 || args.NewIndex < 0 || args.OldIndex >= _targetCollection.Count)
                        {
                            break;
                        }
                        _targetCollection.Move(args.OldIndex, args.NewIndex);
                        break;
                    }
                case OrderedCollectionChangeAction.Reset:
                    {
                        // Only the first _combinedStartIndex entries (the source view models) are
                        // disposed, and those same entries are removed below.
                        foreach (TViewModel item in _targetCollection.Take(_combinedStartIndex))
                        {
                            (item as IDisposable)?.Dispose();
                        }
                        // remove source items
                        for (int idx = 0; idx < _combinedStartIndex; idx++)
                        {
                            // Removing at 0 repeatedly clears the leading source block; with a
                            // boundary of -1 the loop does nothing.
                            _targetCollection.RemoveAt(0);
                        }
                        _combinedStartIndex = _source.Count;
                        break;
                    }
                case OrderedCollectionChangeAction.AddRange:
                    {
                        var list = (args.Item as System.Collections.IEnumerable).Cast<IConfigurableSensor<ISensorConfig>>();

                        int index = args.NewIndex;

                        // An empty target takes the whole range at once; otherwise each item is
                        // inserted in turn, from NewIndex upward, keeping its order.
                        if (_targetCollection.Count == 0)
                        {
                            _targetCollection.AddRange(list.Select(item => _viewModelFactory(item)));
                        }
                        else
                        {
                            foreach (IConfigurableSensor<ISensorConfig> item in list)
                            {
                                var viewModel = _viewModelFactory(item);
                                _targetCollection.Insert(index++, viewModel);
                            }
                        }

                        _combinedStartIndex = _source.Count;
                        break;
                    }
            }
        }

        public void Dispose()
        {
            _source.CollectionChanged -= Source_CollectionChanged;
            _observableCollectionToCombine.CollectionChanged -= ToCombine_CollectionChanged;
        }

        /// <summary>
        /// Copy changes to the combined collection to the target collection.
        /// </summary>
        private void ToCombine_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // can ignore move, since we control the order of items
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                // Moves are skipped because combined items are always appended after the source
                // block, whatever their order in the combined collection.
                return;
            }

            // A reset drops every entry past the source block, so only source view models remain.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // remove items we don't want anymore 
                while (_targetCollection.Count > _source.Count)
                {
                    int idx = _source.Count;
                    TViewModel item = _targetCollection[idx];
                    _targetCollection.RemoveAt(idx);
                    (item as IDisposable)?.Dispose();
                }
                return;
            }

            //get the new items and simply add them to the end of the target collection.
            IEnumerable<TViewModel> newSensors = e.NewItems?.Cast<TViewModel>() ?? Array.Empty<TViewModel>();
            IEnumerable<TViewModel> removedSensors = e.OldItems?.Cast<TViewModel>() ?? Array.Empty<TViewModel>();

            foreach (TViewModel item in newSensors)
            {
                _targetCollection.Add(item);
            }
            // An item that appears both removed and added, as in a replace with the same instance,
            // is kept in the target.
            foreach (TViewModel item in removedSensors.Except(newSensors))
            {
                _targetCollection.Remove(item);
            }
        }
    }
}
