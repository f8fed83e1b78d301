/*
 * Pairs an entity with a timeout; the one-argument constructor uses TimeSpan.Zero as the timeout.
 */
using System;

namespace RalsaFen.Entities;

public readonly struct ImmunityEntry
{
    public readonly Entity Entity;
    public readonly TimeSpan Timeout;

    public ImmunityEntry(Entity entity)
        : this(entity, TimeSpan.Zero) { }
    public ImmunityEntry(Entity entity, TimeSpan timeout)
    {
        Entity = entity;
        Timeout = timeout;
    }
}
