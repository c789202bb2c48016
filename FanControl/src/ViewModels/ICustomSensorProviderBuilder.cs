/*
 * Declares a fluent builder that collects sensor-source registrations for a context type and ends
 * with Build, which returns a CustomSensorProvider for that context; every registration method
 * returns the builder, so calls can be chained.
 */
using FanControl.Models;
using FanControl.Serializable.Interfaces;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;

namespace FanControl.ViewModels
{
    public interface ICustomSensorProviderBuilder<TContext>
    {
        /// <summary>
        /// Registers only a deserializer, with no name, icon or default factory; the serializable
        /// model must itself be an ISensorSourceViewModel with a parameterless constructor.
        /// </summary>
        ICustomSensorProviderBuilder<TContext> AddDeserializationSource<TModel, TSerializableModel>(
            Func<TContext, TSerializableModel, IResult<ISensorSourceViewModel>> deserialize)
            where TSerializableModel : class, ISensorSourceViewModel, new();

        /// <summary>
        /// Also takes a lazily evaluated display name, an icon and a factory for a default
        /// instance, and requires the serializable model to be an ISensorConfig instead.
        /// </summary>
        ICustomSensorProviderBuilder<TContext> AddCustomSensor<TModel, TSerializableModel>(
            Func<string> customSensorTypeName,
            PackIconKind packIconKind,
            Func<TContext, TSerializableModel, IResult<ISensorSourceViewModel>> deserialize,
            Func<TContext, ISensorSourceViewModel> defaultFactory)
            where TSerializableModel : class, ISensorConfig, new();

        /// <summary>
        /// The delegate takes and returns a sequence of ISensorConfig values, so it can reorder
        /// them.
        /// </summary>
        ICustomSensorProviderBuilder<TContext> SetDeserializationOrderingDelegate(Func<IEnumerable<ISensorConfig>, IEnumerable<ISensorConfig>> orderingDelegate);

        CustomSensorProvider<TContext> Build();
    }
}
