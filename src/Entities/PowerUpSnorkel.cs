/*
 * Pickup that grants the snorkel power-up through Player.PowerUp when touched, and reports whether
 * the player accepted it.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
	public class PowerUpSnorkel : PowerUp
	{
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(PowerUpSnorkel).GetFields(PubPrivInst)));
		}



		public PowerUpSnorkel(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
		public PowerUpSnorkel(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.SnorkelPowerUpSprite), data, pos) { }


		public override bool PickedUp(Player player)
		{
			// The pickup is marked dead before the grant, so it is dead whatever PowerUp returns.
			Dead = true;
			return player.PowerUp(PlayerState.KiriSnorkel);
		}


		protected override BaseAI CreateAI()
		{
			return null;
		}
		protected override Entity _Clone()
		{
			// The clone is built from the current X and Y, not the spawn position.
			return new PowerUpSnorkel(ID, data, new Vector2(X, Y));
		}


		public override InventoryItems ItemType => InventoryItems.SnorkelPowerUp;
	}
}
