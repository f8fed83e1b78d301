/*
 * Defines the player's fireball projectile, which is taken from an entity pool through its nested
 * factory. The factory sets the owner. The constructor makes it a temporary, unkillable,
 * gravity-free projectile. CreateAI reuses an existing directional AI, so a pooled fireball is
 * reset rather than given a new AI. Hit leaves the outcome to the target, and Die plays a sound
 * and spawns a poof particle.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

[PooledEntityType(PooledEntityType.Instances.CommonFireball)]
public class Fireball : Entity, IOwnedProjectile {
    /// <summary>
    /// TypeFactory holds no state, so this single shared instance serves every caller.
    /// </summary>
    private static readonly TypeFactory factory = new TypeFactory();
    /// <summary>Speed scalar of yuzu's fireballs.</summary>
    // NOTE: This is mostly the same speed as it was in NSMB2D (3.75), having to step inside platforms is really hard.
    public const double FireballSpeedScalar = 4.0;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Fireball).GetFields(Entity.PubPrivInst)));

    public static TypeFactory Factory => factory;

    public Fireball(int id, JVal data, RectangleF area, Entity owner) : this(id, data, PositionFromArea(area), owner) {
    }

    public Fireball(int id, JVal data, Vector2 pos, Entity owner) : base(id, Assets.Get<ISprite>(AssetType.YuzuFireballSprite), data, pos) {
        CanBeKilled = false;
        collisionStyle = CollisionBoxStyle.Projectile;
        IsTemporary = true;
        HasDropShadow = false;
        Owner = owner;
        GravityScalar = 0;
        CanCollide = true;
    }// End of Constructor

    public Fireball(int id, JVal data, Vector2 pos) : this(id, data, pos, null) {
    }// End of Constructor

    public void Hit(Entity target) {
        if (target == null) return;
        // The target decides how it reacts to this projectile, and the default effects are then
        // applied with this fireball as the source. A null target is ignored.
        target.OnTakeProjectileDamage(this).ApplyDefaultEffects(target, this);
    }// End of Hit()

    public override void Die(bool fade) {
        Dead = true;
        base.Die(fade);
        Audio.PlaySound(AssetType.SfxBounce, BossFrozenScalar, 1.5);
        // Uses CustomPoofSprite when it is set and the default fireball poof otherwise, placed at
        // the graphical center.
        Core.SpawnParticle(CustomPoofSprite ?? AssetType.ParticleFireballPoof, ((IProjectile)this).GetGraphicalCenter(Position, false), true, false, 10);
    }// End of Die()

    protected override BaseAI CreateAI() {
        // A reused fireball may still hold its AIDirectionalProjectile. Resetting it restores a
        // velocity of 4 along +X without creating a new AI.
        if (AI is AIDirectionalProjectile idp) {
            idp.Reset(this, Vector2.UnitX * FireballSpeedScalar);
            return idp;
        }
        return new AIDirectionalProjectile(this, Vector2.UnitX * FireballSpeedScalar);
    }// End of CreateAI()

    protected override Entity _Clone() => new Fireball(ID, data, new Vector2(X, Y), Owner);

    #region Properties
    public override int Points => 0;
    public override bool ApplyMovementPhysics => false;
    public override bool IsEnemy => false;
    public bool IsProjectile => true;
    public Size SpriteSizePixels => new(16, 9);
    /// <summary>
    /// The hitbox is 4 pixels taller than the sprite, which gives 16 by 13.
    /// </summary>
    public Size HitboxSizePixels => new(SpriteSizePixels.Width, SpriteSizePixels.Height + 4);
    public Entity Owner { get; set; }
    bool IProjectile.IsProjectilePassable => true;
    public AssetType? CustomPoofSprite { get; set; }

    #endregion Properties

    public readonly struct TypeFactory : IProjectileFactory {
        public Entity MakeProjectile(Entity entity, Vector2 position) {
            // A null owner produces no fireball.
            if (entity is null) return null;
            Fireball fireball = EntityPool.Get<Fireball>(JVal.Null, position);
            // The owner is set after the pool fetch, because the pool is given only data and
            // position.
            fireball.Owner = entity;
            return fireball;
        }
    }
}// End of Class Fireball
