/*
 * Card for a curve that holds one percentage. Percent is loaded from the curve's config at
 * construction, and each edit is pushed through SetPropertyAndPushConfig. SerializeConfig returns
 * the view model itself, so the pushed config is this object with its current Percent.
 */
using System;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels
{
    /// <summary>
    /// View model for a flat curve, which gives one fixed command whatever the temperature; it is also its own
    /// config.
    /// </summary>
    public class FlatFanCurveViewModel : FanCurveViewModel<IFlatFanCurveConfig>, IFlatFanCurveConfig
    {
        private float _percent;

        public FlatFanCurveViewModel(
            IConfigurableFanCurve<IFlatFanCurveConfig> configurable,
            Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve,
            IDialogService dialogService,
            IDispatcher dispatcher)
            : base(configurable, validateName, deleteFanCurve, dialogService, dispatcher)
        {
            // Unlike the other curve cards, this one gets no clock or temperature sources. It
            // therefore subscribes to nothing, and its disposal is left to the base.
            UpdateFromConfig(configurable.Config);
        }

        public float Percent
        {
            get => _percent;
            set => SetPropertyAndPushConfig(ref _percent, value);
        }

        protected override void DoUpdateFromConfig(IFlatFanCurveConfig config)
        {
            base.DoUpdateFromConfig(config);

            // Set on the field, not the property, so loading a config does not call
            // SetPropertyAndPushConfig.
            _percent = config.Percent;
        }

        protected override IFlatFanCurveConfig SerializeConfig() => this;

        protected override MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService)
            => new MessageViewModel(dispatcher, dialogService)
            {
                Title = FanCurves.Flat,
                Icon = PackIconKind.SlidersHorizontal,
                Text = FanCurves.FlatDescription
            };
    }
}
