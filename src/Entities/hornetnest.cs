/*
 * A stationary, non-colliding, unkillable spawner that releases a pooled hornet every
 * spawnSeconds, or every 4 seconds by default. AISpawner's pre-spawn event fires 0.5 seconds ahead
 * of each spawn and starts a wiggle on the nest. OnPhysicsTick drives the jiggle until that window
 * ends and applies its offset to rendering. A nest that is not set to activate at level start is
 * deactivated when it is not nearby.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
    public class HornetNest : Entity
    {

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(HornetNest).GetFields(PubPrivInst)));
        }

        public HornetNest(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public HornetNest(int id, JVal data, Vector2 pos) : base(id,
                                                                Assets.Get<ISprite>(AssetType.HornetNestSprite),
                                                                data, pos)

        {
            ApplyPhysics = false;
            GravityScalar = 0;
            CanCollide = false;
            CanBeKilled = false;

            if (!ActivateOnLevelStart)
            {
                DeactivateIfNotNearby = true;
            }
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            if (json.ContainsKey("spawnSeconds") && json["spawnSeconds"].IsNumber)
            {
                spawnSeconds = (double)json["spawnSeconds"];
            }

        }

        /// <summary>
        /// Nullable so that a missing key falls back to the 4-second default in CreateAI.
        /// </summary>
        private double? spawnSeconds;

        protected override BaseAI CreateAI()
        {
            return new AISpawner(this, TimeSpan.FromSeconds(spawnSeconds ?? 4), CreateSpawnEntity)
            {
                PreSpawnEventTime = TimeSpan.FromSeconds(wiggleTimeSeconds),
                OnPreSpawn = onPreSpawn
            };
        }
        /// <summary>
        /// Cached in a static field so each CreateAI reuses one delegate instead of converting the
        /// method group again.
        /// </summary>
        private static readonly Action<Entity> onPreSpawn = OnPreSpawn;
        private static void OnPreSpawn(Entity entity)
        {
            if (entity is HornetNest nest)
            {
                nest.wiggling = true;
                nest.wiggleStart = Time.Game;
                nest.wiggleDuration = TimeSpan.FromSeconds(wiggleTimeSeconds);
            }
        }

        private bool wiggling;
        private TimeSpan wiggleStart, wiggleDuration;
        private JiggleInfo wiggle;
        private const double wiggleTimeSeconds = 0.5;
        public override void OnPhysicsTick(TimeSpan elapsed)
        {
            base.OnPhysicsTick(elapsed);

            // A frozen nest keeps its last render offset.
            if (IsFrozen) return;
            // Before the first pre-spawn both times are zero, so the nest starts still; StopJiggle
            // runs on every tick outside a wiggle window.
            if (Time.Game >= wiggleStart + wiggleDuration)
            {
                wiggling = false;
                wiggle = this.StopJiggle();
            }
            else
            {
                wiggle = this.Jiggle(wiggle);
            }
            RenderOffset = wiggle.Offset;
        }

        protected virtual Entity CreateSpawnEntity(AISpawner spawner)
        {
            // The hornet shares the nest's data and position and fades in.
            var spawn = EntityPool.Get<Hornet>(data, Position);
            spawn.FadeIn();
            return spawn;
        }

        protected override Entity _Clone()
        {
            return new HornetNest(ID, data, new Vector2(X, Y));
        }



        public override bool ApplyMovementPhysics => false;
        public override bool IsEnemy => false;

        public override int Points => 0;

    }
}
