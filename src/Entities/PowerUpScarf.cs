/*
 * A scarf power-up with no AI. Picking it up unlocks an achievement, removes the item and hands
 * the KiriScarf state to the player.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class PowerUpScarf : PowerUp {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(PowerUpScarf).GetFields(PubPrivInst)));
        }

        public PowerUpScarf(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public PowerUpScarf(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.ScarfPowerUpSprite), data, pos) { }

        public override bool PickedUp(Player player) {
            // The achievement is unlocked on every pickup, before the power-up result is known.
            Core.Achievements.Unlock(Achievement.GetAchievement("GET_SCARF"));
            // The item is marked dead even if the player refuses the power-up. The returned result
            // is that of player.PowerUp.
            Dead = true;
            return player.PowerUp(PlayerState.KiriScarf);
        }

        protected override BaseAI CreateAI() {
            return null;
        }
        protected override Entity _Clone() {
            return new PowerUpScarf(ID, data, new Vector2(X, Y));
        }
        public override InventoryItems ItemType => InventoryItems.ScarfPowerUp;
    }
}
