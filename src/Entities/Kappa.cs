/*
 * Defines a kappa enemy whose sprite comes from its KappaType and whose behaviour is driven by
 * AIJump. The AI's jumping, falling and grabbing flags drive both the texture choice and the
 * grabber contract. It can grab only while the AI reports grabbing. Grabbing counts as finished
 * once the AI stops grabbing, once the kappa dies, or when it has no AIJump. On death, gravity
 * returns and the sprite is flipped.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Kappa : Entity, IGrabber {
    public KappaType Type;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Kappa).GetFields(Entity.PubPrivInst)));

    public Kappa(int id, JVal data, RectangleF area, KappaType type) : this(id, data, PositionFromArea(area), type) {
    }

    /// <summary>
    /// The sprite asset is offset from KappaFireSprite by the type's numeric value.
    /// </summary>
    public Kappa(int id, JVal data, Vector2 pos, KappaType type) : base(id, Assets.Get<ISprite>(AssetType.KappaFireSprite + (int)type), data, pos) {
        Type = type;
        // Gravity is off while the kappa is alive, and Die sets it back to 1.
        GravityScalar = 0;
        CanCollide = false;
        AnimSpeed = 0.5;
    }// End of Constructor

    /// <summary>
    /// Without a type argument the kappa is a water kappa.
    /// </summary>
    public Kappa(int id, JVal data, Vector2 pos) : this(id, data, pos, KappaType.Water) {
    }// End of Constructor

    // Kappas shouldn't be deflectable
    public override StompResult Stomped(StompEventInfo eventInfo) => StompResult.None.ApplyDefaultEffects(this);

    public bool IsFinishedGrabbing(Entity entity) {
        if (Dead || Dying)
            return true;
        // With no AIJump there is nothing to wait on, so grabbing counts as finished.
        if (AI is not AIJump jai) return true;
        return !jai.Grabbing;
    } // End of IsFinishedGrabbing()

    protected override BaseAI CreateAI() => new AIJump(this, true);

    protected override Entity _Clone() => new Kappa(ID, data, new Vector2(X, Y), Type);

    protected override ISpriteFrame GetTex() {
        // The order of checks is dying, then AI jumping, then falling, then floating in liquid,
        // and otherwise the base frame.
        if (Dead || Dying) return base.GetTex();
        if (AI is AIJump jai) {
            if (jai.Jumping)
                return Sprite.GetJumping(animState, Carrying);
            if (jai.Falling)
                return Sprite.GetFalling(animState, Carrying);
        }
        if (InLiquid) return Sprite.GetFloating(animState, Carrying);

        return base.GetTex();
    }// End of GetTex()

    public override void Die(bool fade) {
        GravityScalar = 1;
        Flipped = true;
        base.Die(fade);
    }// End of Die()

    #region Properties
    public bool CanGrab => (AI is AIJump jmpai) && jmpai.Grabbing;
    public override int Points => 800;
    public override bool ApplyMovementPhysics => false;
    #endregion Properties
}// End of Class Kappa
