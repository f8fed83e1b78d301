/*
 * Defines a tengu enemy that reacts to stomps in two stages. The first default stomp that does not
 * explode it makes it angry, plays an emote and tells AITengu, without applying the stomp's
 * effects. Later stomps, or an exploding stomp, apply normally. While it is emoting, stomps are
 * deflected. Once it is angry and not emoting, it draws its gliding frame.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Tengu : Entity {
    private bool angry;
    private bool stealthImmune;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Tengu).GetFields(Entity.PubPrivInst)));

    public Tengu(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public Tengu(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.TenguSprite), data, pos) {
    }// End of Constructor

    public override void SetProperties(JVal json) {
        base.SetProperties(json);
        if (json.ContainsKey("stealthImmune")) {
            if (json["stealthImmune"].IsBool)
                stealthImmune = (bool)json["stealthImmune"];
        }
    }// End of SetProperties()

    public override StompResult Stomped(StompEventInfo eventInfo) {
        // Returned directly, so no default effects apply while the tengu is emoting.
        if (IsEmoting)
            return StompResult.Deflect;

        var result = eventInfo.DefaultEnemyStompResult();
        // An explosion always takes effect, even on the first stomp.
        if (result == StompResult.Exploded || angry)
            return result.ApplyDefaultEffects(this);

        angry = true;
        Emote(new EmoteAnim(1, 1, false));
        // The angry state is copied into the AI only when the AI is an AITengu.
        if (AI is AITengu tAI) tAI.Angry = angry;
        // Returned without ApplyDefaultEffects, so the first stomp's effects are not applied.
        return result;
    }// End of Stomped()

    public override void Die(bool fade) {
        base.Die(fade);
    }// End of Die()

    protected override ISpriteFrame GetTex() {
        // The gliding frame waits until the anger emote has finished.
        if (angry && !IsEmoting) return Sprite.GetGliding(animState, Carrying);
        return base.GetTex();
    }// End of GetTex()

    protected override BaseAI CreateAI() => new AITengu(this, data, stealthImmune);

    protected override Entity _Clone() => new Tengu(ID, data, new Vector2(X, Y));

    #region Properties
    public override bool ApplyMovementPhysics => false;
    public override int Points => 200;
    #endregion Properties
}// End of Class Tengu
