/*
 * Builds the card view model for a configured fan curve by testing which configuration interface
 * it implements. Each card takes only the shared services it uses from the context. Mix curves
 * also get the list of curves and sync curves get the controls. Graph, linear, trigger and auto
 * curves get the temperature sources and unit, and flat curves get neither sources nor clock.
 */
using System;

using FanControl.Domain.FanCurves;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Service;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    /// <summary>
    /// One card type per domain fan curve type (the engine's FanCurveType).
    /// </summary>
    public class FanCurveFactory : IFanCurveFactory
    {
        public IFanCurveViewModel CreateViewModel(IConfiguredFanCurve<IFanCurveConfig> fanCurve, FanCurveViewModelFactory context)
        {
            // Patterns are tried from top to bottom, so an object that implements several of these
            // interfaces gets the first matching card. Mix and graph are tested by their own
            // interfaces before the generic ones, and a new curve kind needs its own case.
            switch (fanCurve)
            {
                case IConfigurableMixFanCurve mix:
                    return new MixFanCurveViewModel(mix, context.ValidateName, context.Delete, context.DialogService, context.FanCurves, context.ApplicationClock, context.Dispatcher);
                case IConfigurableGraphFanCurve graph:
                    return new GraphFanCurveViewModel(graph, context.ValidateName, context.Delete, context.DialogService, context.TempSources, context.TemperatureUnitProvider, context.ApplicationClock, context.Dispatcher);
                case IConfigurableFanCurve<ILinearFanCurveConfig> linear:
                    return new LinearFanCurveViewModel(linear, context.ValidateName, context.Delete, context.DialogService, context.TempSources, context.TemperatureUnitProvider, context.ApplicationClock, context.Dispatcher);
                case IConfigurableFanCurve<ITriggerFanCurveConfig> trigger:
                    return new TriggerFanCurveViewModel(trigger, context.ValidateName, context.Delete, context.DialogService, context.TempSources, context.TemperatureUnitProvider, context.ApplicationClock, context.Dispatcher);
                case IConfigurableFanCurve<IAutoFanCurveConfig> auto:
                    return new AutoFanCurveViewModel(auto, context.ValidateName, context.Delete, context.DialogService, context.TempSources, context.TemperatureUnitProvider, context.ApplicationClock, context.Dispatcher);
                case IConfigurableFanCurve<IFlatFanCurveConfig> flat:
                    return new FlatFanCurveViewModel(flat, context.ValidateName, context.Delete, context.DialogService, context.Dispatcher);
                case IConfigurableFanCurve<ISyncFanCurveConfig> sync:
                    return new SyncFanCurveViewModel(sync, context.ValidateName, context.Delete, context.DialogService, context.Controls, context.ApplicationClock, context.Dispatcher);
                default:
                    // A null curve matches no pattern and also ends up here, where GetType throws
                    // NullReferenceException.
                    throw new NotSupportedException(fanCurve.GetType().Name);
            }
        }
    }
}
