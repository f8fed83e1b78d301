/*
 * CraneSpawner is an invisible, non-colliding entity that, through an AISpawner, takes a Crane
 * from the pool every spawnSeconds (4 by default) and places it beside itself. When vertSpawnRange
 * is non-zero, each spawn height is jittered by a 12-bit LFSR seeded from FixedRngHash, so the
 * same hash gives the same sequence of heights.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class CraneSpawner : Entity
    {
        private const int spawnRandomBits = 12;
        /// <summary>
        /// Both values equal 2^12 − 1 = 4095: the divisor maps a 12-bit LFSR value onto 0..1, and
        /// the mask trims the seed to 12 bits.
        /// </summary>
        private static readonly double spawnRandomDiv = Math.Pow(2, spawnRandomBits) - 1.0;
        private static readonly uint spawnRandomMask = (uint)Math.Pow(2, spawnRandomBits) - 1;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(CraneSpawner).GetFields(PubPrivInst)));
        }

        private double? spawnSeconds;
        private double vertSpawnRange;

        private LFSR spawnRandom;

        public CraneSpawner(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public CraneSpawner(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.CraneSprite), data, pos)
        {
            ApplyPhysics = false;
            GravityScalar = 0;

            CanCollide = false;
            CanBeKilled = false;

            if (!ActivateOnLevelStart)
            {
                DeactivateIfNotNearby = true;
            }

            Visible = false;

            // An existing LFSR is kept if the constructor runs on an already built object, and it
            // is then reseeded, so each construction restarts the same sequence.
            spawnRandom = spawnRandom ?? new LFSR(spawnRandomBits, 1u);
            spawnRandom.Reset(spawnRandomBits, ((uint)FixedRngHash) & spawnRandomMask);
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            if (json.ContainsKey("spawnSeconds"))
            {
                if (json["spawnSeconds"].IsNumber)
                {
                    spawnSeconds = (double)json["spawnSeconds"];
                }
            }

            if (json.ContainsKey("vertSpawnRange"))
            {
                if (json["vertSpawnRange"].IsNumber)
                {
                    vertSpawnRange = (double)json["vertSpawnRange"];
                }
            }
        }

        protected override BaseAI CreateAI()
        {
            return new AISpawner(this, TimeSpan.FromSeconds(spawnSeconds ?? 4), CreateSpawnEntity);
        }

        protected virtual Entity CreateSpawnEntity(AISpawner spawner)
        {
            Vector2 pos = PositionOffSide(this, 1);

            if (spawnRandom != null && vertSpawnRange != 0)
            {
                // Subtracting 0.5 centres the jitter on zero: a shift of 4095 gives t = 0.5 and a
                // shift of 0 gives −0.5, so the crane lands within half of vertSpawnRange above or
                // below the side position. With a range of 8 and a shift of 1024, t ≈ −0.25 and Y
                // moves by about −2.
                double t = spawnRandom.Shift() / spawnRandomDiv;
                t -= 0.5;

                pos = new Vector2(pos.X, pos.Y + t * vertSpawnRange);
            }

            return EntityPool.Get<Crane>(data, pos);
        }

        protected override Entity _Clone()
        {
            return new CraneSpawner(ID, data, new Vector2(X, Y));
        }

        public override bool ApplyMovementPhysics
        {
            get
            {
                return false;
            }
        }

        public override int Points => 0;
        public override bool IsEnemy => false;
    }
}
