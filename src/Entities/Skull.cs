/*
 * Skull enemy that can be thrown. Each throw reuses its AISkull through Reset instead of building
 * a new one. Stomps are turned into a StompResult here and then applied through the shared default
 * effects.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

[PooledEntityType(32)]
public class Skull : Entity
{
    public bool Thrown;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(Skull).GetFields(PubPrivInst)));
    }

    public Skull(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
    {
    }

    public Skull(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.SkullSprite), data, pos)
    {
        animSpeed = 1.5;
    }

    public override StompResult Stomped(StompEventInfo eventInfo)
    {
        // With a Bootie, a slam explodes the skull and any other stomp bounces. On foot, only a
        // spin jump explodes it; a plain stomp returns Hurt, which ApplyDefaultEffects leaves
        // untouched.
        return ((eventInfo.Vehicle == VehicleType.Bootie) ? (eventInfo.IsBootieSlam ? StompResult.Exploded : StompResult.Bounce)
                                                 : (eventInfo.JumpStyle == JumpStyle.Spin ? StompResult.Exploded : StompResult.Hurt)).ApplyDefaultEffects(this);
    }

    public void AIThrown(int direction)
    {
        if (this.AI is AISkull ai)
            ai.Reset(this, direction, true, this.data);
        else
        {
            // When there is no AISkull yet, CreateAI builds one with direction 0, and it is then
            // reset with the real direction.
            this.AI = this.CreateAI();

            if (this.AI is AISkull ai2)
                ai2.Reset(this, direction, true, this.data);
        }
    }

    protected override BaseAI CreateAI()
    {
        // Reuses the existing AI, for example when the entity is reused, and resets it to
        // direction 0.
        if (this.AI is AISkull ai)
        {
            ai.Reset(this, 0, true, this.data);
            return ai;
        }

        return new AISkull(this, 0, true, this.data);
    }

    protected override Entity _Clone()
    {
        return new Skull(this.ID, this.data, new Vector2(this.X, this.Y));
    }

    public override bool ApplyMovementPhysics => false;

    public override int Points => 75;
}
