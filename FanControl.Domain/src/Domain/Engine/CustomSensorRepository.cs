/*
 * Stores custom sensors in order, using only the shared ordered collection repository behaviour.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using FanControl.Domain.CustomSensors;

namespace FanControl.Domain.Engine
{
    public class CustomSensorRepository : OrderedCollectionRepository<BaseCustomSensor>
    {
        public CustomSensorRepository(OrderedCollection<BaseCustomSensor> sensors) : base(sensors)
        {
        }
    }
}
