/*
 * Data holder for a sensor source built from several sensor sources and a sensor mix function.
 */
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;

namespace FanControl.Serializable
{
    public class SerializableMixSensor : SerializableSensorSource, IMixSensor
    {
        public SensorMixFunction SelectedMixFunction { get; set; }

        public IEnumerable<ISensorSource> SelectedSensors { get; set; }
    }
}
