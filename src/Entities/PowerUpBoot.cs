/*
 * A boot power-up entity with no AI, reported as InventoryItems.BootPowerUp; picking it up marks
 * it Dead and returns true.
 */
using System.Collections.Generic;
using System.Reflection;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities {
	public class PowerUpBoot : PowerUp {
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
			return base.GatherFields(fields.Add(typeof(PowerUpBoot).GetFields(PubPrivInst)));
		}

		public PowerUpBoot(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

		public PowerUpBoot(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.BootieSprite), data, pos) { }

		public override bool PickedUp(Player player) {
			Dead = true;
			return true;
		}



		protected override BaseAI CreateAI() {
			return null;
		}

		protected override Entity _Clone() {
			return new PowerUpBoot(ID, data, new Vector2(X, Y));
		}


		public override InventoryItems ItemType { get { return InventoryItems.BootPowerUp; } }
	}
}
