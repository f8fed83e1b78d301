/*
 * Kunai projectile that flies in a straight line through a pooled AIDirectionalProjectile. Init
 * sets the direction and mirroring so a reused kunai can be aimed again. CreateAI then normalizes
 * the direction to a speed of 3. It is flagged dead directly instead of running the base death,
 * and its hitbox is smaller than its sprite.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

[PooledEntityType(32)]
public class TanukiKunai : Entity, IProjectile
{
    private Vector2 direction;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(TanukiKunai).GetFields(PubPrivInst)));
    }

    public TanukiKunai(int id, JVal data, RectangleF area, Vector2 direction, bool mirrored = false) : this(id, data, PositionFromArea(area), direction, mirrored)
    {
    }

    public TanukiKunai(int id, JVal data, Vector2 pos, Vector2 direction, bool mirrored = false) : base(id, Assets.Get<ISprite>(AssetType.TanukiKunaiSprite), data, pos)
    {
        CanBeKilled = false;
        IsTemporary = true;
        HasDropShadow = false;
        Init(direction, mirrored);
    }

    /// <summary>
    /// The default direction points along +X.
    /// </summary>
    public TanukiKunai(int id, JVal data, Vector2 pos) : this(id, data, pos, Vector2.UnitX, false)
    {
    }

    public void Init(Vector2 direction, bool mirrored)
    {
        Mirror = mirrored;
        this.direction = direction;
    }

    protected override Entity _Clone()
    {
        return new TanukiKunai(this.ID, this.data, new Vector2(this.X, this.Y), this.direction, false);
    }

    public override bool ApplyMovementPhysics => true;

    public override bool IsEnemy => true;

    public bool IsProjectile => true;

    public override void Update()
    {
        // Dying kunai are animated here as well as in base.Update.
        if (Dying)
            Animate();
        base.Update();
    }

    public override void Die(bool fade)
    {
        // Skips the base death handling; the kunai is only flagged dead.
        Dead = true;
    }

    protected override ISpriteFrame? GetTex()
    {
        return base.GetTex();
    }

    protected override BaseAI CreateAI()
    {
        // A zero direction cannot be normalized, so (1, 1) is used instead. Example: a direction
        // of (4, 0) becomes (1, 0), giving a velocity of (3, 0).
        var dir = (direction == Vector2.Zero ? Vector2.One : direction).Normalize();
        if (AI is AIDirectionalProjectile ai)
        {
            // A reused kunai resets its existing AI instead of allocating a new one.
            ai.Reset(this, dir * 3);
            return ai;
        }

        return new AIDirectionalProjectile(this, dir * 3);
    }

    public void Hit(Entity target)
    {
        Die();
    }

    public Size SpriteSizePixels => new Size(16, 16);

    public Size HitboxSizePixels
    {
        get
        {
            var sz = SpriteSizePixels;
            // Four pixels smaller each way than the sprite, so 12 by 12.
            return new Size(sz.Width - 4, sz.Height - 4);
        }
    }

    bool IProjectile.IsProjectilePassable => true;
}
