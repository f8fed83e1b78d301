/*
 * Defines a crab enemy that meanders under AIMeander. A bootie stomp uses the default enemy rule.
 * Otherwise a spin jump explodes it and a plain stomp has no effect. Level data can turn off
 * flipping on touch or make the crab fast, which also picks a palette and a higher speed that
 * CreateAI passes on.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Crab : Entity {
    private bool fast;
    private bool flipOnTouch;
    
    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Crab).GetFields(Entity.PubPrivInst)));

    public Crab(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public Crab(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.CrabSprite), data, pos) {
    }// End of Constructor

    public override StompResult Stomped(StompEventInfo eventInfo) {
        StompResult result = eventInfo.Vehicle == VehicleType.Bootie ? eventInfo.DefaultEnemyStompResult() :
            eventInfo.JumpStyle == JumpStyle.Spin ? StompResult.Exploded : StompResult.None;

        return result.ApplyDefaultEffects(this);
    }// End of Stomped()

    public override void SetProperties(JVal json) {
        // Set to true before the base call, so data without a boolean flipOnTouch keeps the
        // flipping behaviour.
        flipOnTouch = true;
        base.SetProperties(json);
        if (json.ContainsKey("flipOnTouch")) {
            if (json["flipOnTouch"].IsBool)
                flipOnTouch = (bool)json["flipOnTouch"];
        }
        if (json.ContainsKey("fast")) {
            if (json["fast"].IsBool && (bool)json["fast"]) {
                fast = true;
                // A palette that has already been assigned is kept.
                if (Pal == default)
                    Pal = Palette.GetPalette("fast-crab");
            }
        }
    }// End of SetProperties()

    /// <summary>
    /// A fast crab moves at 0.78125 instead of 0.625, which is 1.25 times the normal speed.
    /// </summary>
    protected override BaseAI CreateAI() => new AIMeander(this, false, data, fast ? 0.78125 : 0.625) {
        FlipOnTouch = flipOnTouch,
    };

    protected override Entity _Clone() => new Crab(ID, data, new Vector2(X, Y));

    #region Properties
    public override bool ApplyMovementPhysics => false;
    public override int Points => 150;
    #endregion Properties
}// End of Class Crab
