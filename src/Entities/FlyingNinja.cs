/*
 * Defines a non-colliding flying enemy that ignores movement physics, is driven by an AIKiteNinja,
 * and attacks with a fan of three shurikens whose spread depends on the octant passed to Throw.
 * Throw picks three local directions, and ThrowShuriken turns each into a pooled projectile
 * spawned just outside the sprite. Each projectile's facing comes from the sign of its direction's
 * X combined with this entity's own facing.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class FlyingNinja : Entity, IKiteNinja
    {
        /// <summary>
        /// Adds the fields reflected from this type to the list, then hands the list to the base
        /// class to extend further.
        /// </summary>
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(FlyingNinja).GetFields(PubPrivInst)));
        }

        public FlyingNinja(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public FlyingNinja(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.FlyingTanukiSprite), data, pos)
        {
            CanCollide = false;
            RenderOffset = new Vector2(0.0, 8.0);
        }

        /// <summary>
        /// Directions are local to the entity: positive X points the way it faces, and the Bottom
        /// volley uses +Y while the Up volley uses -Y. Emote 1 goes with the Bottom and
        /// lower-diagonal volleys and emote 2 with the rest. Octants not listed throw nothing.
        /// </summary>
        public void Throw(RelativeOctant octant)
        {
            switch (octant)
            {
                default:
                    break;
                case RelativeOctant.Bottom:
                    Emote(new(1, 1.0, false));
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    ThrowShuriken(new(-1.0, 1.0));
                    ThrowShuriken(new(0.0, 1.0));
                    ThrowShuriken(new(1.0, 1.0));
                break;
                case RelativeOctant.BottomRight:
                case RelativeOctant.BottomLeft:
                    Emote(new(1, 1.0, false));
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    ThrowShuriken(new(1.0, 0.0));
                    ThrowShuriken(new(1.0, 1.0));
                    ThrowShuriken(new(0.0, 1.0));
                    break;
                case RelativeOctant.Left:
                case RelativeOctant.Right:
                    Emote(new(2, 1.0, false));
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    ThrowShuriken(new(1.0, -1.0));
                    ThrowShuriken(new(1.0, 0.0));
                    ThrowShuriken(new(1.0, 1.0));
                    break;
                case RelativeOctant.UpLeft:
                case RelativeOctant.UpRight:
                    Emote(new(2, 1.0, false));
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    ThrowShuriken(new(0.0, -1.0));
                    ThrowShuriken(new(1.0, 0.0));
                    ThrowShuriken(new(1.0, -1.0));
                    break;
                case RelativeOctant.Up:
                    Emote(new(2, 1.0, false));
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    ThrowShuriken(new(0.0, -1.0));
                    ThrowShuriken(new(-1.0, -1.0));
                    ThrowShuriken(new(1.0, -1.0));
                    break;
            }
        }

        private void ThrowShuriken(Vector2 dir)
        {
            // A negative X flips the projectile's facing relative to this entity, and X is then
            // stored as its absolute value. The projectile therefore always gets a non-negative X,
            // with its direction carried by the mirror flag.
            bool mirror = dir.X < 0.0 ? !Mirror : Mirror;
            dir = new Vector2(Math.Abs(dir.X), dir.Y);
            // Example: a sprite 2 tall and 1 wide with RenderOffset (0, 8) gives offset = (0, -1)
            // + (0, 0.5) = (0, -0.5). For dir (1, 1) the push is (0.354, 0.354), giving offset2 =
            // (0.354, -0.146).
            Vector2 offset = new Vector2(0.0, Sprite == null ? 0.0 : -Sprite.SizeY / 2.0) + RenderOffset / 16.0;
            double radOff = Sprite == null ? 0.0 : Sprite.SizeX / 2.0;
            Vector2 offset2 = dir == Vector2.Zero ? offset : (offset + dir.Normalize() * radOff);

            // Spawn X adds offset2.X when unmirrored and subtracts it when mirrored. Because dir
            // is already absolute here, the (-1, 1) and (1, 1) shurikens start at the same point
            // and differ only in facing.
            TanukiKunai kun = EntityPool.Get<TanukiKunai>(JVal.Null, new Vector2(X - (Mirror ? offset2.X : -offset2.X), Y + offset2.Y));
            kun.IsTemporary = true;
            kun.Init(dir, mirror);
            kun.SetSprite(Assets.Get<ISprite>(AssetType.TanukiShurikenSprite));
            Core.SpawnEntity(kun);
        }
        
        protected override BaseAI CreateAI()
        {
            return new AIKiteNinja(this, 3);
        }
        
        /// <summary>
        /// Only ID, data and the current position are passed on; everything else starts from the
        /// constructor.
        /// </summary>
        protected override Entity _Clone()
        {
            return new FlyingNinja(ID, data, new(X, Y));
        }

        public override bool ApplyMovementPhysics => false;
        
        public override int Points => 500;
    }
}
