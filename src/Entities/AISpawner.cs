/*
 * Creates a new entity from a factory delegate at a repeating interval, which GetTimeOffset can
 * vary each cycle, and fires OnPreSpawn once per cycle PreSpawnEventTime before each spawn.
 * Elapsed game time accumulates in spawnElapsed, and any overshoot carries into the next cycle.
 * OnActivate sets the timer half a second short of SpawnInterval, so with no offset the first
 * spawn comes half a second after activation.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public class AISpawner : BaseAI
    {
        public CreateSpawnEntityDelegate CreateEntity;

        public bool SpawnAsPermanent { get; set; }
        public TimeSpan SpawnInterval;

        public Func<TimeSpan> GetTimeOffset { get; set; }

        private TimeSpan spawnElapsed; 

        public TimeSpan PreSpawnEventTime { get; set; }
        public Action<Entity> OnPreSpawn { get; set; }

        private bool eventNotified;

        public AISpawner(Entity parent, TimeSpan spawnInterval, CreateSpawnEntityDelegate createEntity) : base(parent)
        {
            CreateEntity = createEntity;
            SpawnInterval = spawnInterval;
        }

        private TimeSpan GetNextInterval()
        {
            var time = SpawnInterval;
            if (GetTimeOffset != null)
            {
                time += GetTimeOffset();
                // A non-positive total becomes one 60 Hz frame, e.g. a 2 s interval with a -3 s
                // offset waits 1/60 s.
                if (time <= TimeSpan.Zero) time = TimeSpan.FromSeconds(1.0 / 60);
            }

            return time;
        }

        protected override IEnumerable<int> Routine()
        {
            TimeSpan nextInterval = GetNextInterval();
            TimeSpan nextPreSpawnEvent = nextInterval - PreSpawnEventTime;
            eventNotified = false;
            
            while (true)
            {
                spawnElapsed += Time.GameElapsed;

                if (spawnElapsed >= nextPreSpawnEvent && !eventNotified)
                {
                    eventNotified = true;
                    if (OnPreSpawn != null) OnPreSpawn(Parent);
                }
                
                if (spawnElapsed >= nextInterval)
                {
                    spawnElapsed -= nextInterval;
                    nextInterval = GetNextInterval();
                    // If the carried overshoot already covers the new interval, it is reduced
                    // modulo SpawnInterval, e.g. 2.3 s left with a 1 s base becomes 0.3 s.
                    if (spawnElapsed >= nextInterval) spawnElapsed = TimeSpan.FromTicks(spawnElapsed.Ticks % SpawnInterval.Ticks);
                    nextPreSpawnEvent = nextInterval - PreSpawnEventTime;
                    eventNotified = false;

                    Entity newProj = CreateEntity(this);
                    if (newProj != null)
                    {
                        // Spawned entities are marked temporary unless SpawnAsPermanent is set.
                        if (!SpawnAsPermanent) newProj.IsTemporary = true;
                        Core.SpawnEntity(newProj);
                    }
                }
                
                yield return 1;
            }
        }

        public override void OnActivate()
        {
            spawnElapsed = SpawnInterval - TimeSpan.FromSeconds(0.5);
        }
    }
}
