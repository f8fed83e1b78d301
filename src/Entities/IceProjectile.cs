/*
 * A pooled ice shot that freezes whatever it hits. The factory takes instances from EntityPool and
 * records the firing entity as Owner. On a hit the target is frozen, and a frozen target may be
 * added to the owner's disabled block list. The shot then dies with a bounce sound. Movement comes
 * from AIRoseProjectile, which is reused when a pooled instance already has one.
 */
using System.Collections.Generic;
using Franca;
using RalsaFen.Entities;

namespace RalsaFen.Entities
{
    [PooledEntityType(16)]
    public class IceProjectile : Entity, IOwnedProjectile, IProjectile
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
            => base.GatherFields(fields.Add(typeof(IceProjectile).GetFields(PubPrivInst)));

        #region factory
        static readonly TypeFactory factory = new();


        public static TypeFactory Factory => factory;

        public readonly struct TypeFactory : IProjectileFactory
        {
            public Entity? MakeProjectile(Entity entity, Vector2 position)
            {
                // No projectile is made without an entity to own it.
                if (entity is null)
                    return null;
                var projectile = EntityPool.Get<IceProjectile>(JVal.Null, position);
                projectile.Owner = entity;
                return projectile;
            }
        }
        #endregion

        public IceProjectile(int id, JVal data, RectangleF area, Entity owner) : this(id, data, PositionFromArea(area), owner) { }
        public IceProjectile(int id, JVal data, Vector2 pos, Entity owner) : base(id, Assets.Get<Sprites.ISprite>(AssetType.YuzuIceProjectileSprite), data, pos)
        {
            CanBeKilled = false;
            collisionStyle = CollisionBoxStyle.Projectile;

            IsTemporary = true;
            HasDropShadow = false;
            Owner = owner;
        }

        public IceProjectile(int id, JVal data, Vector2 pos) : this(id, data, pos, null) { }

        public void Hit(Entity target)
        {
            // A null target is ignored, and the projectile stays alive.
            if (target == null) 
                return;

            target.Freeze();
            // Only a target that actually froze is registered with the owner.
            if(Owner != null && target.IsFrozen)
            {
                var volume = Owner.GetPhysicsVolume(Owner);
                Owner.GetCollisionInfo(out Rectangle _, out RectangleF top, out RectangleF _);
                // The target is added only when the top of the owner's physics volume lies above
                // the bottom of its top collision area.
                if (volume.Top < top.Bottom)
                    Owner.AddDisabledBlockEntity(target);
            }
            Die();
        }

        public override void Die(bool fade)
        {
            Dead = true;
            base.Die(fade);
            Audio.PlaySound(AssetType.SfxBounce, BossFrozenScalar, 1.5);
        }

        protected override BaseAI? CreateAI()
        {
            // A pooled instance keeps its AIRoseProjectile, so it is reset to this entity instead
            // of creating a new one.
            if (AI is AIRoseProjectile rose)
            {
                rose.Reset(this);
                return rose;
            }
            return new AIRoseProjectile(this);
        }

        protected override Entity _Clone() => new IceProjectile(ID, data, new(X, Y), Owner);

        public override int Points => 0;
        public override bool ApplyMovementPhysics => false;
        public override bool IsEnemy => false;

        public bool IsProjectile => true;
        public Size SpriteSizePixels => new(11, 11);
        public Size HitboxSizePixels
        {
            get
            {
                var spriteSize = SpriteSizePixels;
                // The hitbox is 4 pixels larger than the 11 by 11 sprite: 15 by 15.
                return new(spriteSize.Width + 4, spriteSize.Height + 4);
            }
        }

        bool IProjectile.IsProjectilePassable => true;

        #region IOwnedProjectile
        public Entity? Owner { get; set; }
        #endregion
    }
}
