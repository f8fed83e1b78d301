/*
 * Snowball projectile that flies on a fixed diagonal through a pooled AIDirectionalProjectile. It
 * is flagged dead without the base death handling: Die sets Dead at once, and GetTex sets it when
 * a dying animation has looped. Update keeps animating while dying. Its hitbox is larger than its
 * sprite.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

[PooledEntityType(16)]
public class Snowball : Entity, IProjectile
{
    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(Snowball).GetFields(PubPrivInst)));
    }

    public Snowball(int id, JVal data, RectangleF area, bool mirrored = false) : this(id, data, PositionFromArea(area))
    {
        // The chained constructor gets the default false, so the flag is applied here.
        this.Mirror = mirrored;
    }

    public Snowball(int id, JVal data, Vector2 pos, bool mirrored = false) : base(id, Assets.Get<ISprite>(AssetType.SnowballSprite), data, pos)
    {
        this.Mirror = mirrored;
        this.CanBeKilled = false;
        this.IsTemporary = true;
        this.animSpeed = 0.5;
        HasDropShadow = false;
    }

    public Snowball(int id, JVal data, Vector2 pos) : this(id, data, pos, false)
    {
    }

    protected override Entity _Clone()
    {
        return new Snowball(this.ID, this.data, new Vector2(this.X, this.Y));
    }

    public override bool ApplyMovementPhysics => true;

    public override bool IsEnemy => true;

    public bool IsProjectile => true;

    public override void Update()
    {
        // Dying snowballs are animated here as well as in base.Update.
        if (Dying)
            Animate();
        base.Update();
    }

    public override void Die(bool fade)
    {
        // Skips the base death handling; the snowball is only flagged dead.
        Dead = true;
    }

    protected override ISpriteFrame? GetTex()
    {
        var t = base.GetTex();
        // Ends the dying animation after one full loop.
        if (Dying && this.HasAnimLooped)
            Dead = true;
        return t;
    }

    private IEnumerable<int> Flattened()
    {
        while (!this.HasAnimLooped)
            yield return 1;
    }

    protected override BaseAI CreateAI()
    {
        // The direction is always (1, 1) normalized, about (0.707, 0.707). Multiplied by 2, it
        // gives a velocity of length 2.
        var dir = (Vector2.One).Normalize();
        if (AI is AIDirectionalProjectile ai)
        {
            // A reused snowball resets its existing AI instead of allocating a new one.
            ai.Reset(this, dir * 2);
            return ai;
        }

        return new AIDirectionalProjectile(this, dir * 2);
    }

    public void Hit(Entity target)
    {
        // Hitting anything removes the snowball.
        Die();
    }

    public Size SpriteSizePixels => new Size(11, 11);

    public Size HitboxSizePixels
    {
        get
        {
            var sz = SpriteSizePixels;
            // Four pixels wider and taller than the sprite, so 15 by 15.
            return new Size(sz.Width + 4, sz.Height + 4);
        }
    }

    bool IProjectile.IsProjectilePassable => true;
}
