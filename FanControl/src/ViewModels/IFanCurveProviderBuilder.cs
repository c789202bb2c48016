/*
 * Declares a fluent builder that gathers fan-curve registrations for a context type and ends with
 * Build, which returns a FanCurveProvider for that context; each registration method returns the
 * builder for chaining.
 */
using FanControl.Models;
using FanControl.Serializable.Interfaces;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;

namespace FanControl.ViewModels
{
    public interface IFanCurveProviderBuilder<TContext>
    {
        /// <summary>
        /// Registers only a deserializer that turns a serializable IFanCurveId model into a result
        /// holding a fan-curve view model.
        /// </summary>
        IFanCurveProviderBuilder<TContext> AddDeserializationSource<TModel, TSerializableModel>(
            Func<TContext, TSerializableModel, IResult<IFanCurveViewModel>> deserialize)
            where TSerializableModel : class, IFanCurveId, new();

        /// <summary>
        /// Adds a lazily evaluated type name, an icon and a default-instance factory to the
        /// deserializer.
        /// </summary>
        IFanCurveProviderBuilder<TContext> AddFanCurve<TModel, TSerializableModel>(
            Func<string> fanCurveTypeName,
            PackIconKind packIconKind,
            Func<TContext, TSerializableModel, IResult<IFanCurveViewModel>> deserialize,
            Func<TContext, IFanCurveViewModel> defaultFactory)
            where TSerializableModel : class, IFanCurveId, new();

        /// <summary>
        /// The delegate receives and returns IFanCurveId values.
        /// </summary>
        IFanCurveProviderBuilder<TContext> SetDeserializationOrderingDelegate(Func<IEnumerable<IFanCurveId>, IEnumerable<IFanCurveId>> orderingDelegate);

        FanCurveProvider<TContext> Build();
    }
}
