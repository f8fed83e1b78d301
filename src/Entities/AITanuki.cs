/*
 * Adds a throw at the top of each hop. A wrapped AIStationaryHopper waits 120 frames between hops,
 * at strength 2, and calls PeakJumpAction at the apex. From there GetTex steps through a sequence.
 * First it holds still with gravity off and shows the roll animation. When that loops it throws a
 * kunai and shows the shoot animation. When that loops it restores gravity and shows the ease-out
 * frames for the rest of the jump. The flags bAtApex, bFiring and bFired carry the sequence from
 * one call to the next.
 */
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class AITanuki : BaseAI
{
    private BaseAI HopAI;
    bool bAtApex = false;
    bool bFiring = false;
    bool bFired = false;

    public AITanuki(Entity parent)
        : base(parent)
    {
        HopAI = new AIStationaryHopper(parent, false, 2, 120, PeakJumpAction);
    }

    protected override IEnumerable<int> Routine()
    {
        while (true) {
            // The hopper runs inside this routine and advances one tick per tick of this AI.
            HopAI.Tick();
            yield return 1;
        }
    }

    protected void PeakJumpAction()
    {
        bAtApex = true;
        Parent.ResetAnimation();
    }
    protected void Throw()
    {
        var kunai = EntityPool.Get<TanukiKunai>(JVal.Null, new(Parent.X - (Parent.Mirror ? 1 : -1), Parent.Y));
        kunai.IsTemporary = true;
        kunai.Init(Vector2.One, Parent.Mirror);
        Parent.PlaySoundIfVisible(AssetType.SfxThrow);
        Core.SpawnEntity(kunai);
    }

    public override ISpriteFrame? GetTex(AnimState animState, bool carrying)
    {
        ISpriteFrame? tex = null;

        // Gravity and vertical speed are zeroed on every call during the apex step, so the entity
        // hangs in the air until the roll animation loops.
        if (bAtApex) {
            Parent.GravityScalar = 0;
            Parent.SpeedY = 0;
            tex = Parent.Sprite.GetRoll(animState, carrying);

            if (Parent.HasAnimLooped) {
                tex = null;
                Parent.ResetAnimation();
                bAtApex = false;
                bFiring = true;
                // bFiring is set just before this, so the shoot block below replaces the cleared
                // frame on the same call.
                Throw();
            }
        }

        if (bFiring) {
            tex = Parent.Sprite.GetShoot(animState, carrying);

            if (Parent.HasAnimLooped) {
                tex = null;
                Parent.ResetAnimation();
                bAtApex = false;
                bFiring = false;
                bFired = true;
                Parent.GravityScalar = 1;
            }
        }

        if (Parent.Jumping) {
            if (bFired && Parent.Sprite.HasSpecialEaseOut) {
                tex = Parent.Sprite.GetSpecialEaseOut(animState, carrying);
            }
        }
        else {
            // Landing clears bFired, so the ease-out shows only in the jump in which a throw
            // happened.
            bFired = false;
        }

        return tex;
    }
}
