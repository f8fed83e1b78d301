/*
 * Defines a patrolling fish enemy that level data can turn into a missile. SetProperties reads the
 * missile flag and CreateAI uses it, so the flag must be set before the AI is built. A missile
 * carp gets a bullet AI, and a plain carp patrols.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Carp : Entity {
    private bool missile;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Carp).GetFields(Entity.PubPrivInst)));

    public Carp(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public Carp(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.CarpSprite), data, pos) {
        ApplyPhysics = false;
    }// End of Constructor

    public override void SetProperties(JVal json) {
        base.SetProperties(json);
        if (json.ContainsKey("missile")) {
            // A missing key or a non-boolean value leaves missile false.
            if (json["missile"].IsBool && (bool)json["missile"]) {
                missile = true;
                // A palette that has already been assigned is kept, and only the default value is
                // replaced.
                if (Pal == default)
                    Pal = Palette.GetPalette("missile-carp");
                // Only missile carps scale their speed by BossFrozenScalar.
                SpeedScalar *= BossFrozenScalar;
            }
        }
    }// End of SetProperties()

    protected override BaseAI CreateAI() {
        if (missile)
            return new AIBullet(this, data, 1);
        return new AIPatrol(this);
    }// End of CreateAI()

    protected override Entity _Clone() => new Carp(ID, data, new Vector2(X, Y));

    #region Properties
    public override bool ApplyMovementPhysics => false;
    public override int Points => 150;
    #endregion Properties
}// End of Class Carp
