/*
 * Enemy arrow projectile whose sprite frame is chosen from its direction of travel rather than
 * from time. GetTex compares the current position with the last recorded one. Once the arrow has
 * moved at least directionDelta, it maps the movement angle to one of sixteen frames; smaller
 * moves keep the previous frame. CreateAI reuses a pooled AIArrow through Reset when one exists,
 * ticks it once, then places lastPos behind the arrow along the AI's initial direction so the
 * first frame already points the right way.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

[PooledEntityType(16)]
public class Arrow : Entity, IProjectile
{
    /// <summary>
    /// Minimum movement before the facing frame is recomputed. It is compared squared (0.015625) to
    /// avoid a square root.
    /// </summary>
    private const double directionDelta = 0.125;
    private const double dirDeltaSq = directionDelta * directionDelta;
    /// <summary>
    /// π/8 divides a full turn into 16 frames of 22.5 degrees each.
    /// </summary>
    private const double rotSegment = System.Math.PI / 8;

    private Vector2 target;
    private Vector2 lastPos;
    private double lastDir;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(Arrow).GetFields(PubPrivInst)));
    }

    public Arrow(int id, JVal data, RectangleF area, Vector2 target) : this(id, data, PositionFromArea(area), target)
    {
    }

    public Arrow(int id, JVal data, Vector2 pos, Vector2 target) : base(id, Assets.Get<ISprite>(AssetType.ArrowSprite), data, pos)
    {
        CanBeKilled = false;
        IsTemporary = true;
        // NaN marks that there is no previous position, so the next GetTex only records the
        // position and reuses lastDir.
        this.lastPos = new Vector2(double.NaN, double.NaN);
        CanMirror = false;
        GravityScalar = 0;
        HasDropShadow = false;
        BaseHeight = 3;
        Init(target);
    }

    public Arrow(int id, JVal data, Vector2 pos) : this(id, data, pos, Vector2.Zero)
    {
    }

    public void Init(Vector2 target)
    {
        this.target = target;
    }

    protected override ISpriteFrame? GetTex()
    {
        double dir;
        if (double.IsNaN(this.lastPos.X) || double.IsNaN(this.lastPos.Y))
        {
            dir = this.lastDir;
            this.lastPos = Position;
        }
        else
        {
            var p = Position;
            var d = p - this.lastPos;
            if (d.LengthSquared() >= dirDeltaSq)
            {
                this.lastPos = p;
                // Example: a movement angle of π/4 divided by π/8 rounds to 2, so frame 2 is
                // shown.
                dir = (d.GetRotation() / rotSegment).Round().Wrap(0, 16);
            }
            else
            {
                dir = this.lastDir;
            }
        }

        // The frame is set directly from the direction, so the animation does not advance with
        // time.
        animState.HasAnimLooped = false;
        animState.Frame = dir;
        lastDir = dir;

        return Sprite!.GetMoving(animState);
    }

    private void InitAI(AIArrow ai)
    {
        var dir = ai.InitialDir;
        var mag2 = dir.LengthSquared();
        if (mag2 < dirDeltaSq)
        {
            // Stretches a short initial direction past the threshold. Example: a length squared of
            // 0.01 gives mul 1.5625, so dir is scaled by 3.125 and its new length squared is about
            // 0.098.
            var mul = dirDeltaSq / mag2;
            dir *= mul * 2;
        }
        this.lastPos = new Vector2(X - dir.X, Y - dir.Y);
    }

    protected override BaseAI CreateAI()
    {
        if (AI is AIArrow ai)
        {
            ai.Reset(this, this.target, BaseHeight);
        }
        else
        {
            ai = new AIArrow(this, this.target, BaseHeight);
        }

        // InitialDir is read by InitAI only after this first tick.
        ai.Tick();
        InitAI(ai);

        return ai;
    }

    public override void TickAI()
    {
        // Hidden arrows do not run their AI.
        if (Visible)
        {
            base.TickAI();
        }
    }

    public void Hit(Entity target)
    {
        // Only a hit on the player destroys the arrow.
        if (target is Player)
            Die();
    }

    public override void Die(bool fade)
    {
        Dead = true;
        base.Die(fade);
    }

    protected override Entity _Clone()
    {
        return new Arrow(this.ID, this.data, new Vector2(this.X, this.Y), this.target);
    }

    public override bool ApplyMovementPhysics => false;

    public override bool IsEnemy => true;

    public bool IsProjectile => true;

    public Size SpriteSizePixels => new Size(16, 16);

    public Size HitboxSizePixels => new Size(16, 16);

    public double BaseHeight { get; set; }

    bool IProjectile.IsProjectilePassable => true;
}
