/*
 * A temporary wall spear that acts as a platform. It starts a 6 second life on Activate, flickers
 * its alpha for the last 1.5 seconds and then despawns with a vanish particle. As an IAnchor it
 * never moves or crushes, and it reports itself as a wall sticker.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    [PooledEntityType(4)]
    public class WallSpear : TileEntity, IAnchor
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields) => base.GatherFields(fields.Add(typeof(WallSpear).GetFields(PubPrivInst)));

        public const double AliveTime = 6;
        public const double FlickerTime = 1.5d;

        public WallSpear(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        { }

        public WallSpear(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.YuzuSpearSprite), data, pos)
        {
            IsPlatform = true;
        }

        public override RectangleF GetPhysicsVolume(Entity physicsTarget)
        {
            const double width = 2.9375d;
            const double height = 0.6875d;
            const double yOffset = 0.625d; // of sprite
            // A standable strip 2.9375 wide and 0.375 tall with its top at Y - 0.625. Its left
            // edge is X - 0.6875, or X - 2.25 when mirrored, so the strip reaches mostly right, or
            // mostly left when mirrored.
            double x = Mirror ? X - (width - height) : X - height;
            double y = Y - yOffset;

            return new RectangleF(x, y, width, 0.375d);
        }

        public override void Activate()
        {
            activatedTime = Time.Game;
            base.Activate();
        }

        private TimeSpan activatedTime;

        public override void Update()
        {
            if (Activated && !Dead && !Dying)
            {
                var elapsed = Time.Game - activatedTime;
                if (elapsed >= TimeSpan.FromSeconds(AliveTime))
                {
                    Despawn();
                }
                else
                {
                    // Flicker gets the time measured from the 4.5 second mark, so its input runs
                    // from 0 to 1.5 seconds.
                    var flickerStart = TimeSpan.FromSeconds(AliveTime - FlickerTime);
                    if (elapsed >= flickerStart)
                    {
                        elapsed -= flickerStart;
                        Alpha = Flicker(elapsed);
                    }
                }
            }

            base.Update();
        }
        protected override Entity _Clone() => new WallSpear(ID, data, new Vector2(X, Y));
        protected override BaseAI CreateAI() => null;

        public override bool ApplyMovementPhysics => false;

        public void Despawn()
        {
            Dead = true;
            // Resets Alpha to 1, undoing any flicker value.
            Alpha = 1;
            Core.SpawnParticle(AssetType.ParticleSpearVanish, Position, false, false, 30d, Mirror, false);
        }

        public void Anchoring(Entity ent) { }
        public void AnchorTouched(Entity ent) { }

        Vector2 IAnchor.AnchorMovement => Vector2.Zero;
        bool IAnchor.Crusher => false;
        public bool IsWallSticker => true;
    }
}
