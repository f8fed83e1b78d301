/*
 * Defines a rolling enemy whose stomp outcome depends on the rolling flag that its AI reports.
 * While it rolls, a bootie slam explodes it, any other bootie stomp or a spin jump kills it, and a
 * plain stomp does nothing. When it is not rolling, the default enemy stomp rule applies.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class BigPango : Entity {
    private bool stealthImmune;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(BigPango).GetFields(Entity.PubPrivInst)));

    public BigPango(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public BigPango(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.BigPangoSprite), data, pos) {
    }// End of Constructor

    public override StompResult Stomped(StompEventInfo eventInfo) {
        var result = Rolling ?
            eventInfo.Vehicle == VehicleType.Bootie ? eventInfo.IsBootieSlam ? StompResult.Exploded : StompResult.Die :
                (eventInfo.JumpStyle == JumpStyle.Spin ? StompResult.Die : StompResult.None)
            : eventInfo.DefaultEnemyStompResult();
        return result.ApplyDefaultEffects(this);
    }// End of Stomped()

    #region Properties
    public override bool ApplyMovementPhysics => false;
    public override int Points => 75;
    /// <summary>
    /// Reads the rolling state from the AI, so it is false whenever the AI is not an AIBigPango.
    /// </summary>
    public bool Rolling => AI is not AIBigPango big ? false : big.Rolling;
    /// <summary>
    /// Block breaking follows the rolling state, and the setter ignores any value it is given.
    /// </summary>
    public override bool CanBreakBlocksHorizontally { get => Rolling; protected set { } }
    #endregion Properties

    /// <summary>
    /// Passes 0 instead of BossFrozenScalar when stealthImmune is set.
    /// </summary>
    protected override BaseAI CreateAI() => new AIBigPango(this, 6, stealthImmune ? 0 : BossFrozenScalar, true);

    protected override Entity _Clone() => new BigPango(ID, data, new Vector2(X, Y));
}// End of Class BigPango
