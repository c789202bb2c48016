/*
 * Registry of fan curve kinds that serves two purposes: offering choices for creating new curves,
 * and turning stored curve records back into view models. A builder obtained from GetBuilder
 * collects registrations, each mapping a stored record type to a deserializer and optionally
 * adding a user-visible choice with a name, icon and default factory. Deserialize optionally
 * reorders the stored records with a delegate, then looks up each record's runtime type and yields
 * the deserializer's result.
 */
using System;
using System.Collections.Generic;
using MaterialDesignThemes.Wpf;
using FanControl.Models;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    public class FanCurveProvider<TContext> : IFanCurveProvider<TContext>, IFanCurveProviderBuilder<TContext>
    {
        private readonly List<IFanCurveChoice<TContext>> _availableFanCurves = new List<IFanCurveChoice<TContext>>();
        /// <summary>
        /// Keyed by the exact runtime type of the stored record; a derived type does not match its
        /// base's entry.
        /// </summary>
        private readonly Dictionary<Type, Func<TContext, IFanCurveId, IResult<IFanCurveViewModel>>> _deserializeFactories = new Dictionary<Type, Func<TContext, IFanCurveId, IResult<IFanCurveViewModel>>>();
        /// <summary>
        /// Optional; when null, records are deserialized in the given order.
        /// </summary>
        private Func<IEnumerable<IFanCurveId>, IEnumerable<IFanCurveId>> _orderingDelegate;

        /// <summary>
        /// One entry in the list of fan curves a user can create, pairing display data with a
        /// factory.
        /// </summary>
        public class FanCurveChoice : IFanCurveChoice<TContext>
        {
            private readonly Func<string> _fanCurveTypeName;
            private readonly PackIconKind _packIconKind;
            private readonly Func<TContext, IFanCurveViewModel> _defaultFactory;

            public FanCurveChoice(Func<string> name, PackIconKind packIconKind, Func<TContext, IFanCurveViewModel> defaultFactory)
            {
                _fanCurveTypeName = name;
                _packIconKind = packIconKind;
                _defaultFactory = defaultFactory;
            }

            /// <summary>
            /// Invoked on every read, so the displayed name reflects the delegate's current result.
            /// </summary>
            public string Name => _fanCurveTypeName.Invoke();
            public PackIconKind Icon => _packIconKind;
            public IFanCurveViewModel CreateNew(TContext context)
            {
                return _defaultFactory.Invoke(context);
            }
        }
        /// <summary>
        /// The constructor is private, so this is the only way to obtain an instance.
        /// </summary>
        public static IFanCurveProviderBuilder<TContext> GetBuilder()
        {
            return new FanCurveProvider<TContext>();
        }

        private FanCurveProvider() { }

        /// <summary>
        /// Lazy: nothing runs until enumerated, and records whose type has no registered
        /// deserializer are skipped without error.
        /// </summary>
        public IEnumerable<IResult<IFanCurveViewModel>> Deserialize(IEnumerable<IFanCurveId> fanCurves, TContext context)
        {
            var orderedAndCombined = _orderingDelegate?.Invoke(fanCurves) ?? fanCurves;

            foreach (var storedFanCurve in orderedAndCombined)
            {
                if (_deserializeFactories.TryGetValue(storedFanCurve.GetType(), out var func))
                    yield return func.Invoke(context, storedFanCurve);
            }
        }

        /// <summary>
        /// Returns the same instance, so later builder calls still affect it.
        /// </summary>
        public FanCurveProvider<TContext> Build() => this;

        public IFanCurveProviderBuilder<TContext> AddFanCurve<TModel, TSerializableModel>(Func<string> fanCurveTypeName, PackIconKind packIconKind, Func<TContext, TSerializableModel, IResult<IFanCurveViewModel>> deserialize, Func<TContext, IFanCurveViewModel> defaultFactory)
            where TSerializableModel : class, IFanCurveId, new()
        {
            _availableFanCurves.Add(new FanCurveChoice(fanCurveTypeName, packIconKind, p => defaultFactory(p)));
            // Dictionary.Add throws ArgumentException if the same record type is registered twice,
            // including across AddDeserializationSource.
            _deserializeFactories.Add(typeof(TSerializableModel), (p, s) => deserialize(p, s as TSerializableModel));
            return this;
        }

        /// <summary>
        /// Registers only a deserializer, so records of this type can load but are not offered as a
        /// new choice.
        /// </summary>
        public IFanCurveProviderBuilder<TContext> AddDeserializationSource<TModel, TSerializableModel>(Func<TContext, TSerializableModel, IResult<IFanCurveViewModel>> deserialize) 
            where TSerializableModel : class, IFanCurveId, new()
        {
            _deserializeFactories.Add(typeof(TSerializableModel), (p, s) => deserialize(p, s as TSerializableModel));
            return this;
        }

        /// <summary>
        /// Each call replaces the previous delegate.
        /// </summary>
        public IFanCurveProviderBuilder<TContext> SetDeserializationOrderingDelegate(Func<IEnumerable<IFanCurveId>, IEnumerable<IFanCurveId>> orderingDelegate)
        {
            _orderingDelegate = orderingDelegate;
            return this;
        }

        public IReadOnlyCollection<IFanCurveChoice<TContext>> AvailableFanCurves => _availableFanCurves;
    }
}
