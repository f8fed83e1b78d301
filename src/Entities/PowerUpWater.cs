/*
 * Defines the water power-up, which meanders through AIPowerUpMeander at 1.5 times its base speed.
 * Picking it up marks it dead and returns the result of giving the player the shark state.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class PowerUpWater : PowerUp {
    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(PowerUpWater).GetFields(Entity.PubPrivInst)));

    public PowerUpWater(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public PowerUpWater(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.WaterPowerUpSprite), data, pos) {
        // Multiplies the speed scalar that the base constructor set, so the factor of 1.5 stacks
        // on top of it.
        SpeedScalar *= 1.5;
    }// End of Constructor

    public override bool PickedUp(Player player) {
        Dead = true;
        return player.PowerUp(PlayerState.YuzuShark);
    }// End of PickedUp()

    protected override BaseAI CreateAI() => new AIPowerUpMeander(this, false, data);

    protected override Entity _Clone() => new PowerUpWater(ID, data, new Vector2(X, Y));

    public override InventoryItems ItemType => InventoryItems.WaterPowerUp;
}// End of Class PowerUpWater
