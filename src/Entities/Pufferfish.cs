/*
 * Defines a pufferfish enemy driven by AIGhost, with this class supplying the conditions for
 * switching state. It aggroes only when the player is near and in liquid. It deaggroes when the
 * player leaves liquid, reaches DeaggroDistance, dies or is dying, or has been in full stealth for
 * more than 2.5 seconds while stealth is effective. ChangeState swaps between the calm and aggro
 * sprites and plays an emote on every change.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Pufferfish : Entity, IGhostly, IPatroller {
    public const double DeaggroDistance = 8;
    private TimeSpan patrolTimeOffset;
    private bool stealthImmune;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Pufferfish).GetFields(Entity.PubPrivInst)));

    public Pufferfish(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public Pufferfish(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.PufferfishSprite), data, pos) {
        ApplyPhysics = true;
        GravityScalar = 0;
        SpeedScalar = new SpeedScalar(0.85, 1);
    }// End of Constructor

    public override StompResult Stomped(StompEventInfo eventInfo) {
        // A bootie stomp deflects, a spin jump kills, and a plain stomp does nothing.
        var result = eventInfo.Vehicle == VehicleType.Bootie ? StompResult.Deflect :
            (eventInfo.JumpStyle == JumpStyle.Spin ? StompResult.Die : StompResult.None);
        return result.ApplyDefaultEffects(this);
    }// End of Stomped()

    #region Properties
    public override bool ApplyMovementPhysics => true;
    public override int Points => 300;
    #endregion Properties

    #region Spikes
    public override void SetProperties(JVal json) {
        base.SetProperties(json);
        // Computed on each SetProperties call and exposed only through
        // IPatroller.PatrolTimeOffset.
        patrolTimeOffset = this.GetDefaultPatrolTimeOffset();
        if (json.ContainsKey("stealthImmune")) {
            if (json["stealthImmune"].IsBool)
                stealthImmune = (bool)json["stealthImmune"];
        }
    }

    public void ChangeState(AIGhost.GhostState state) {
        if (state == AIGhost.GhostState.Aggro) {
            Sprite = Assets.Get<ISprite>(AssetType.PufferAggroSprite);
            Emote(new EmoteAnim(1, 1, false));
        } else {
            Sprite = Assets.Get<ISprite>(AssetType.PufferfishSprite);
            Emote(new EmoteAnim(1, 1, false));
        }
    }// End of ChangeState()

    /// <summary>
    /// Matches the AIGhost condition signature. Only the player and playerNear are used here.
    /// </summary>
    private static bool AggroCondition(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness) {
        if (player is null)
            return false;

        return playerNear && player.InLiquid;
    }// End of AggroCondition()

    private static bool DeaggroCondition(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness) {
        // A missing player always deaggroes.
        if (player is null)
            return true;

        if (player is Player yuzu) {
            // he'll instantly de-aggro if for whatever reason yuzu's been in stealth for a minimum time.
            if (yuzu.FullStealthTime.TotalSeconds > 2.5 && stealthEffectiveness > 0) {
                return true;
            }
        }

        // Example: a player in water at a distance of exactly 8 deaggroes, because the test is >=
        // DeaggroDistance. At 7.9 the pufferfish stays aggro unless another clause holds.
        return !player.InLiquid || playerDist >= DeaggroDistance || player.Dead || player.Dying;
    }// End of DeaggroCondition()

    /// <summary>
    /// The passive condition never holds.
    /// </summary>
    private static bool PassiveCondition(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness) => false;

    /// <summary>
    /// Passes 0 instead of 0.75 when stealthImmune is set.
    /// </summary>
    protected override BaseAI CreateAI() => new AIGhost(this, stealthImmune ? 0 : 0.75, false) {
        AggroCondition = AggroCondition,
        DeaggroCondition = DeaggroCondition,
        PassiveCondition = PassiveCondition,
        PatrolWaitTime = TimeSpan.FromSeconds(0.5),
        StayInWater = true,
    };

    protected override Entity _Clone() => new Pufferfish(ID, data, new Vector2(X, Y));

    TimeSpan IPatroller.PatrolTimeOffset => patrolTimeOffset;
    #endregion Spikes
}// End of Class Pufferfish
