/*
 * A pickup that puts the player into the YuzuEarth state. It moves with AIPowerUpMeander, and its
 * speed is multiplied by BossFrozenScalar when created.
 */
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class PowerUpEarth : PowerUp
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
            => base.GatherFields(fields.Add(typeof(PowerUpEarth).GetFields(PubPrivInst)));

        public PowerUpEarth(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public PowerUpEarth(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.EarthPowerUpSprite), data, pos)
        {
            SpeedScalar *= BossFrozenScalar;
        }

        public override bool PickedUp(Player player)
        {
            // The pickup is marked dead before the power-up is applied, whatever PowerUp returns.
            Dead = true;
            return player.PowerUp(PlayerState.YuzuEarth);
        }

        protected override BaseAI? CreateAI() => new AIPowerUpMeander(this, true, data);
        protected override Entity _Clone() => new PowerUpEarth(ID, data, new(X, Y));

        public override InventoryItems ItemType => InventoryItems.EarthPowerUp;
    }
}
