/*
 * A cloud power-up item with no AI. Picking it up removes it and reports success without changing
 * the player here.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class PowerUpCloud : PowerUp {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(PowerUpCloud).GetFields(PubPrivInst)));
        }

        public PowerUpCloud(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {}
        public PowerUpCloud(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.ItemIconCloud), data, pos) {}

        /// <summary>
        /// Always returns true, whatever the player's state.
        /// </summary>
        public override bool PickedUp(Player player) {
            Dead = true;
            return true;
        }

        protected override BaseAI CreateAI() {
            return null;
        }
        protected override Entity _Clone() {
            return new PowerUpCloud(ID, data, new Vector2(X, Y));
        }
        /// <summary>
        /// ItemType tells the inventory which item this pickup is.
        /// </summary>
        public override InventoryItems ItemType => InventoryItems.CloudPowerUp;
    }
}
