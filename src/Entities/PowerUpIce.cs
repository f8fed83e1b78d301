/*
 * A pickup with no AI that puts the player into the YuzuSnow state. On pickup it marks itself dead
 * and returns the result of PowerUp.
 */
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;


namespace RalsaFen.Entities
{
    public class PowerUpIce : PowerUp
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
            => base.GatherFields(fields.Add(typeof(PowerUpIce).GetFields(PubPrivInst)));

        public PowerUpIce(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public PowerUpIce(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.IcePowerUpSprite), data, pos) { }

        public override bool PickedUp(Player player)
        {
            // Dead is set whether or not PowerUp succeeds.
            Dead = true;
            return player.PowerUp(PlayerState.YuzuSnow);
        }

        protected override BaseAI? CreateAI() => null;
        protected override Entity _Clone() => new PowerUpIce(ID, data, new(X, Y));

        public override InventoryItems ItemType => InventoryItems.IcePowerUp;

    }
}
