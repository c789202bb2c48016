/*
 * Presents a sensor identifier that has no matching sensor as a sensor source with no type and no
 * reading. Its names come from the CustomSensors.MissingSensor resource text followed by the
 * identifier.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    internal class MissingSensor : ViewModel, ISensorSourceViewModel
    {
        public string Origin { get; } = "-";

        public MissingSensor(IDispatcher dispatcher, ISensorId sensorId) : base(dispatcher)
        {
            Identifier = sensorId.Identifier;
        }

        public BackendSensorType Type => BackendSensorType.None;
        public string DisplayName => Name;
        public float? Value => null;

        /// <summary>
        /// DisplayName and NickName both return this, so changing Identifier changes all three
        /// names.
        /// </summary>
        public string Name => CustomSensors.MissingSensor + " " + Identifier;
        public string NickName => Name;

        public bool IsHidden => false;

        public string Identifier { get; set; }
    }
}
