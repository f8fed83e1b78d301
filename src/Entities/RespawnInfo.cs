/*
 * An immutable pairing of an entity with an optional respawn time.
 */
using System;

namespace RalsaFen.Entities {
    public readonly struct RespawnInfo {
        public readonly TimeSpan? RespawnTime;
        public readonly Entity Entity;

        public RespawnInfo(TimeSpan? respawnTime, Entity entity) {
            RespawnTime = respawnTime;
            Entity = entity;
        }
    }
}
