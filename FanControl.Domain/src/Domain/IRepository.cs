/*
 * Read-only lookup of entities by id, with an event when the available entities change.
 */
using System;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public interface IRepository<out TEntity, in TId>
    {
        TEntity Get(TId id);
        IEnumerable<TEntity> GetAll();
        event Action AvailableEntitiesChanged;
    }
}
