/*
 * Keeps the ordered Control collection through the shared base repository. It exposes that
 * collection through the repository interface for configured controls, whose explicit GetAll and
 * Get forward to the base's stored items and Get.
 */
using System.Collections.Generic;
using System.Linq;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Engine
{
    public class ControlRepository : OrderedCollectionRepository<Control>, 
        ISensorRepository<IConfiguredSensor<IControlConfig>>
    {
        public ControlRepository(OrderedCollection<Control> sensors) : base(sensors)
        {
        }

        IEnumerable<IConfiguredSensor<IControlConfig>> IRepository<IConfiguredSensor<IControlConfig>,
            ISensorId>.GetAll()
        {
            return _sensors.AsEnumerable();
        }

        IConfiguredSensor<IControlConfig> IRepository<IConfiguredSensor<IControlConfig>, ISensorId>.Get(ISensorId id) => Get(id);
    }
}
