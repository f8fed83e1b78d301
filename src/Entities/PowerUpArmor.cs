/*
 * A pickup that gives the player the YuzuArmor state: PickedUp marks it dead and returns the
 * player's PowerUp result. It has no AI, and clones are built at its current position.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class PowerUpArmor : PowerUp
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(PowerUpArmor).GetFields(PubPrivInst)));
        }

        public PowerUpArmor(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public PowerUpArmor(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.ArmorPowerUpSprite),
            data, pos)
        {
        }

        public override bool PickedUp(Player player)
        {
            // The pickup is marked dead whatever PowerUp returns.
            Dead = true;
            return player.PowerUp(PlayerState.YuzuArmor);
        }

        protected override BaseAI CreateAI() => null;

        protected override Entity _Clone() => new PowerUpArmor(ID, data, new Vector2(X, Y));

        public override InventoryItems ItemType => InventoryItems.ArmorPowerUp;
    }
}
