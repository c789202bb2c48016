using System;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.MVVM;
using FanControl.Resources;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels
{
    /// <summary>
    /// One entry of the "add fan curve" and "add sensor" menus: the type's name and icon, and the command that adds a
    /// new one of that type to the engine (named after the type; the engine makes the name unique). The card appears
    /// through the main window's synchronizers.
    /// </summary>
    public class ChoiceViewModel : ViewModel
    {
        private ChoiceViewModel(IDispatcher dispatcher, Enum @enum, string name, PackIconKind icon, Action add)
            : base(dispatcher)
        {
            Enum = @enum;
            Name = name;
            Icon = icon;
            Command = new Command(add);
        }

        /// <summary>
        /// The fan curve type or custom sensor type this entry adds.
        /// </summary>
        public Enum Enum { get; }

        public string Name { get; }

        public PackIconKind Icon { get; }

        public ICommand Command { get; }

        public static ChoiceViewModel FanCurveChoice(IApplicationContext context, FanCurveType type, IFanControlEngine engine)
        {
            var (name, icon) = type switch
            {
                FanCurveType.Linear => (FanCurves.Linear, PackIconKind.ChartLineVariant),
                FanCurveType.Graph => (FanCurves.Graph, PackIconKind.SineWave),
                FanCurveType.Trigger => (FanCurves.Trigger, PackIconKind.Pin),
                FanCurveType.Mix => (FanCurves.Mix, PackIconKind.ChartMultiline),
                FanCurveType.Auto => (FanCurves.Auto, PackIconKind.LightningBoltOutline),
                FanCurveType.Flat => (FanCurves.Flat, PackIconKind.SlidersHorizontal),
                FanCurveType.Sync => (FanCurves.Sync, PackIconKind.Sync),
                _ => (type.ToString(), PackIconKind.ChartLine),
            };

            return new ChoiceViewModel(context, type, name, icon, () => engine.AddFanCurve(type, name));
        }

        public static ChoiceViewModel CustomSensorChoice(IApplicationContext context, CustomSensorType type, IFanControlEngine engine)
        {
            var (name, icon) = type switch
            {
                CustomSensorType.Mix => (CustomSensors.Mix, PackIconKind.SigmaLower),
                CustomSensorType.TimeAverage => (CustomSensors.TimeAverage, PackIconKind.ChartLine),
                CustomSensorType.File => (CustomSensors.File, PackIconKind.FileCodeOutline),
                CustomSensorType.Offset => (CustomSensors.Offset, PackIconKind.Delta),
                _ => (type.ToString(), PackIconKind.Thermometer),
            };

            return new ChoiceViewModel(context, type, name, icon, () => engine.AddCustomSensor(type, name));
        }
    }
}
