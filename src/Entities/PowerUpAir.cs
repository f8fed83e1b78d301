/*
 * Defines the air power-up, which moves under AILeaf with quarter gravity and no collision. When
 * it drops out of a block, its AI is cleared and full gravity and collision are restored. Picking
 * it up marks it dead and returns the result of giving the player the bird state.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class PowerUpAir : PowerUp {

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(PowerUpAir).GetFields(Entity.PubPrivInst)));

    public PowerUpAir(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public PowerUpAir(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.AirPowerUpSprite), data, pos) {
        CanCollide = false;
        GravityScalar = 0.25;
        CanMirror = false;
    }// End of Constructor

    #region AI
    protected override void OnDropOutOfBlock() {
        SetAI(null);
        GravityScalar = 1;
        CanCollide = true;
    }

    public override bool PickedUp(Player player) {
        // Marked dead before the power-up call, so it is consumed whatever that call returns.
        Dead = true;
        return player.PowerUp(PlayerState.YuzuBird);
    }// End of PickedUp()

    protected override BaseAI CreateAI() => new AILeaf(this);

    protected override Entity _Clone() => new PowerUpAir(ID, data, new Vector2(X, Y));
    #endregion AI

    public override InventoryItems ItemType => InventoryItems.AirPowerUp;
}// End of Class PowerUpAir
