/*
 * Defines the fire power-up, which moves under AIFlop until it drops out of a block, at which
 * point its AI is cleared. Picking it up marks it dead and returns the result of giving the player
 * the dragon state.
 */
#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class PowerUpFire : PowerUp {
    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(PowerUpFire).GetFields(Entity.PubPrivInst)));

    public PowerUpFire(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }// End of Constructor

    public PowerUpFire(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.FirePowerUpSprite), data, pos) {
    }// End of Constructor

    public override bool PickedUp(Player player) {
        // Marked dead before the power-up call, so it is consumed whatever that call returns.
        Dead = true;
        return player.PowerUp(PlayerState.YuzuDragon);
    }// End of PickedUp()

    #region AI
    /// <summary>
    /// Only the AI is cleared here, and gravity and collision stay unchanged.
    /// </summary>
    protected override void OnDropOutOfBlock() => SetAI(null);
    protected override BaseAI CreateAI() => new AIFlop(this);
    protected override Entity _Clone() => new PowerUpFire(ID, data, new Vector2(X, Y));
    #endregion AI

    public override InventoryItems ItemType => InventoryItems.FirePowerUp;
}// End of Class PowerUpFire
