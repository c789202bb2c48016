/*
 * Keeps a UI collection of sensor view models in step with two inputs. The first is an ordered
 * source of configurable sensors, turned into view models by a factory and kept at the front. The
 * second is an observable collection of existing view models, appended after them. Source changes
 * are replayed through the dispatcher, while changes to the combined collection are applied on
 * whatever thread raises them. _combinedStartIndex marks where the combined items begin, so a
 * source reset removes only source entries. The constructor subscribes to both inputs, replays the
 * whole source as one AddRange, then copies the current combined items; Dispose only unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

public class TemperatureAndCustomSensorsCollectionSynchronizer<TViewModel> : IDisposable
    where TViewModel : ISensorSourceViewModel
{
    private readonly IReadOnlyOrderedCollection<IConfigurableSensor<ISensorConfig>> _source;
    private readonly ObservableCollection<TViewModel> _observableCollectionToCombine;
    private readonly ObservableCollection<TViewModel> _targetCollection;
    private readonly Func<IConfigurableSensor<ISensorConfig>, TViewModel> _viewModelFactory;
    private readonly IDispatcher _dispatcher;
    /// <summary>
    /// Index where combined items begin; -1 until the first source change. Reset uses it as the
    /// number of source entries to remove.
    /// </summary>
    private int _combinedStartIndex = -1;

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

        // Treating the existing source as one range added at index 0 builds the first block of
        // view models and sets _combinedStartIndex to the source count.
        Source_CollectionChanged(
            OrderedCollectionChangedEventArgs.AddRange(_source, 0)
        );

        // Combined items are added after the source-built block, so they sit behind it.
        foreach (var tempSource in observableCollectionToCombine)
        {
            destination.Add(tempSource);
        }
    }

    private void Source_CollectionChanged(OrderedCollectionChangedEventArgs args)
    {
        // This code must run on the dispatcher thread because it's interacting with the UI

        _dispatcher.Invoke(() => {
            switch (args.Action)
            {
                case OrderedCollectionChangeAction.Add: {
                    var viewModel = _viewModelFactory.Invoke((IConfigurableSensor<ISensorConfig>) args.Item);
                    // A negative index, or one at or past the end, appends instead of inserting.
                    if (args.NewIndex >= 0 && args.NewIndex < _targetCollection.Count)
                    {
                        _targetCollection.Insert(args.NewIndex, viewModel);
                    }
                    else
                    {
                        _targetCollection.Add(viewModel);
                    }

                    // Set from the source count after the change, so it tracks how many leading
                    // target entries belong to the source.
                    _combinedStartIndex = _source.Count;
                }
                    break;
                case OrderedCollectionChangeAction.Remove:
                    if (args.OldIndex >= 0 && args.OldIndex < _targetCollection.Count)
                    {
                        var removedItem = _targetCollection[args.OldIndex];
                        _targetCollection.RemoveAt(args.OldIndex);
                        (removedItem as IDisposable)?.Dispose();
                        // Only updated when something was actually removed.
                        _combinedStartIndex = _source.Count;
                    }
                    break;
                case OrderedCollectionChangeAction.Move:
                    if (args.OldIndex >= 0 && args.NewIndex >= 0 && args.OldIndex < _targetCollection.Count)
                    {
                        _targetCollection.Move(args.OldIndex, args.NewIndex);
                    }
                    break;
                case OrderedCollectionChangeAction.Reset:
                    // Only the first _combinedStartIndex entries are removed and disposed, so
                    // combined items stay in the target and keep running.
                    for (int i = 0; i < _combinedStartIndex; i++)
                    {
                        // Always takes index 0, because each removal shifts the remaining source
                        // entries down; with _combinedStartIndex 3, three items go from the front,
                        // and with -1 nothing is removed.
                        var removedItem = _targetCollection[0];
                        _targetCollection.RemoveAt(0);
                        (removedItem as IDisposable)?.Dispose();
                    }

                    // Re-read from the source so later changes start from its current size.
                    _combinedStartIndex = _source.Count;

                    break;
                case OrderedCollectionChangeAction.AddRange:
                {
                    // The payload arrives as a non-generic enumerable and is cast item by item to
                    // sensors.
                    var items = (args.Item as IEnumerable).Cast<IConfigurableSensor<ISensorConfig>>();
                    var index = args.NewIndex;

                    // An empty target takes the whole batch at once; otherwise items are inserted
                    // one by one from NewIndex, so NewIndex 2 with three items fills positions 2,
                    // 3 and 4.
                    if (_targetCollection.Count == 0)
                    {
                        _targetCollection.AddRange(items.Select(item => _viewModelFactory.Invoke(item)));
                    }
                    else
                    {
                        foreach (var item in items)
                        {
                            var viewModel = _viewModelFactory.Invoke(item);
                            _targetCollection.Insert(index++, viewModel);
                        }
                    }

                    _combinedStartIndex = _source.Count;
                    break;
                }
            }
        });
    }

    public void Dispose()
    {
        _source.CollectionChanged -= Source_CollectionChanged;
        _observableCollectionToCombine.CollectionChanged -= ToCombine_CollectionChanged;
    }

    private void ToCombine_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Moves are ignored, so reordering the combined collection does not reorder the target.
        if (e.Action == NotifyCollectionChangedAction.Move)
        {
            return;
        }

        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            // A reset drops and disposes every entry past the source block; the index stays at
            // _source.Count because each removal shifts the next combined item into it.
            while (_targetCollection.Count > _source.Count)
            {
                int index = _source.Count;
                var removedItem = _targetCollection[index];
                _targetCollection.RemoveAt(index);
                (removedItem as IDisposable)?.Dispose();
            }
            return;
        }
        
        // Null NewItems or OldItems become empty sequences, so Add, Remove and Replace events all
        // pass through the same two loops.
        var newItems = e.NewItems?.Cast<TViewModel>() ?? Array.Empty<TViewModel>();
        var oldItems = e.OldItems?.Cast<TViewModel>() ?? Array.Empty<TViewModel>();
        
        // New items are always appended at the end, whatever index the event reports.
        foreach (var item in newItems)
        {
            _targetCollection.Add(item);
        }

        // Except skips any item that also appears in NewItems, so an item replaced by itself is
        // not removed after being appended.
        foreach (var item in oldItems.Except(newItems))
        {
            _targetCollection.Remove(item);
        }
    }
}
