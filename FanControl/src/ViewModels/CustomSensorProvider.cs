/*
 * Registers sensor kinds in a builder and turns saved sensor configs back into sensor view models.
 * Callers start with GetBuilder, chain the Add and Set methods, then call Build, which returns the
 * same instance. Deserialize first applies the optional ordering delegate, then picks a factory by
 * each config's runtime type. Configs with no registered type are skipped. Only AddCustomSensor
 * also adds an entry to AvailableCustomSensors.
 */
using System;
using System.Collections.Generic;
using MaterialDesignThemes.Wpf;
using FanControl.Models;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

public class CustomSensorProvider<TContext> : ICustomSensorProvider<TContext>, ICustomSensorProviderBuilder<TContext>
{
    /// <summary>
    /// The sorting of the IEnumerable order has a huge impact on the sensor initialization:<br></br>
    /// Small example: the sensors depend on each other, the one that relies on the others - deserealize later.
    /// </summary>
    private Func<IEnumerable<ISensorConfig>, IEnumerable<ISensorConfig>>? _orderingDelegate;

    private readonly List<ICustomSensorChoice<TContext>> _availableCustomSensors = new();
    /// <summary>
    /// Keyed by exact runtime type. A subclass of a registered config type finds no factory,
    /// because the lookup uses GetType.
    /// </summary>
    private readonly Dictionary<Type, Func<TContext, ISensorConfig, IResult<ISensorSourceViewModel>>> _deserializeFactories = new();

    /// <summary>
    /// Private, so instances come only from GetBuilder.
    /// </summary>
    private CustomSensorProvider()
    {
    }

    public static ICustomSensorProviderBuilder<TContext> GetBuilder()
        => new CustomSensorProvider<TContext>();

    public IEnumerable<IResult<ISensorSourceViewModel>> Deserialize(IEnumerable<ISensorConfig> customSensors, TContext context)
    {
        // With no delegate set, the configs keep the order they arrived in.
        var customSensorsProcessed = _orderingDelegate?.Invoke(customSensors) ??
            customSensors;

        // This is an iterator, so nothing runs until the result is enumerated. Each new
        // enumeration reorders the configs and calls the factories again.
        foreach (var sensor in customSensorsProcessed)
        {
            // Unmatched configs are dropped silently: three configs with two of them registered
            // yield two results.
            if (_deserializeFactories.TryGetValue(sensor.GetType(), out var factory))
            {
                yield return factory(context, sensor);
            }
        }
    }

    /// <summary>
    /// Returns this same object, so Add calls made after Build still change the provider.
    /// </summary>
    public CustomSensorProvider<TContext> Build()
        => this;

    public ICustomSensorProviderBuilder<TContext> AddCustomSensor<TModel, TSerializableModel>(Func<string> customSensorTypeName, PackIconKind packIconKind, Func<TContext, TSerializableModel, IResult<ISensorSourceViewModel>> deserialize, Func<TContext, ISensorSourceViewModel> defaultFactory)
        where TSerializableModel : class, ISensorConfig, new()
    {
        _availableCustomSensors.Add(new CustomSensorChoice(customSensorTypeName, packIconKind, defaultFactory));
        // Dictionary.Add throws ArgumentException if the same serializable type is registered
        // twice.
        _deserializeFactories.Add(typeof(TSerializableModel), (p, s) => deserialize(p, s as TSerializableModel));

        return this;
    } 

    public ICustomSensorProviderBuilder<TContext> AddDeserializationSource<TModel, TSerializableModel>(Func<TContext, TSerializableModel, IResult<ISensorSourceViewModel>> deserialize)
        where TSerializableModel : class, ISensorSourceViewModel, new()
    {
        // Shares the dictionary with AddCustomSensor, so a type registered by either method cannot
        // be registered again.
        _deserializeFactories.Add(typeof(TSerializableModel), (p, s) => deserialize(p, (object)s as TSerializableModel));

        return this;
    }

    public ICustomSensorProviderBuilder<TContext> SetDeserializationOrderingDelegate(Func<IEnumerable<ISensorConfig>, IEnumerable<ISensorConfig>> orderingDelegate)
    {
        // A later call replaces the earlier delegate.
        _orderingDelegate = orderingDelegate;

        return this;
    }

    public IReadOnlyCollection<ICustomSensorChoice<TContext>> AvailableCustomSensors
        => _availableCustomSensors;

    public class CustomSensorChoice : ICustomSensorChoice<TContext>
    {
        private readonly Func<string> _customSensorTypeName;
        private readonly PackIconKind _packIconKind;
        private readonly Func<TContext, ISensorSourceViewModel> _defaultFactory;

        public CustomSensorChoice(Func<string> customSensorTypeName, PackIconKind packIconKind, Func<TContext, ISensorSourceViewModel> defaultFactory)
        {
            _customSensorTypeName = customSensorTypeName;
            _packIconKind = packIconKind;
            _defaultFactory = defaultFactory;
        }

        /// <summary>
        /// The delegate is called again on every read; the name is not cached.
        /// </summary>
        public string Name => _customSensorTypeName();

        public PackIconKind Icon => _packIconKind;

        public ISensorSourceViewModel CreateNew(TContext context)
        {
            // Each call builds a new view model through the registered default factory.
            return _defaultFactory(context);
        }
    }
}
