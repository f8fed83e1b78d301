/*
 * Abstract base for map props that act like tiles. They skip physics, cannot be killed, do not
 * collide or mirror, are not enemies, and have a physics volume unless a subclass turns it off.
 * Bonk and Touched are hooks for subclasses and do nothing here.
 */
using Franca;
using RalsaFen;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public abstract class TileEntity : Entity
    {
        public TileEntity(int id, ISprite sprite, JVal data, Vector2 pos, SpriteDrawOrder? defaultDrawOrder = null, bool setDefaultDrawOrder = true) : base(id, sprite, data, pos)
        {
            ApplyPhysics = false;
            CanBeKilled = false;
            CanCollide = false;
            CanMirror = false;
            HasPhysicsVolume = true;

            // A drawOrder already set on the entity wins, then the caller's default, then
            // BeforeEntities.
            if (setDefaultDrawOrder) DrawOrder = this.drawOrder ?? defaultDrawOrder ?? SpriteDrawOrder.BeforeEntities;
        }

        public override RectangleF GetPhysicsVolume(Entity physicsTarget)
        {
            // With HasPhysicsVolume off, an empty rectangle replaces the base volume.
            if (!HasPhysicsVolume) return RectangleF.Empty;

            return base.GetPhysicsVolume(physicsTarget);
        }

        public virtual bool Bonk(Entity player) => false;

        public virtual void Touched(Entity player)
        {
        }

        public override bool IsEnemy => false;
        public override bool ApplyMovementPhysics => false;
        public bool IsSlipperySurface { get; set; }
        public bool HasPhysicsVolume { get; set; }
        public bool IsPlatform { get; set; }
    }
}
