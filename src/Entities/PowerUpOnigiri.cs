using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
	public class PowerUpOnigiri : PowerUp
	{
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(PowerUpOnigiri).GetFields(PubPrivInst)));
		}



		public PowerUpOnigiri(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
		public PowerUpOnigiri(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.OnigiriPowerUpSprite), data, pos) { }


		public override bool PickedUp(Player player)
		{
			// Marked dead first, so the item disappears even when the pickup is refused.
			Dead = true;

			// The guard rejects anything at ArcadeRevive or above, but the grant is only Default. A player
			// already at Default picks it up again with true returned and the sound played.
			if (Core.GameState.ActivePlayer != PlayerType.Kiri || Core.GameState.ActiveState.SecondChance >= SecondChanceType.ArcadeRevive)
				return false;

			Core.GameState.ActiveState.SecondChance = SecondChanceType.Default;
			Audio.PlaySound(AssetType.SfxPowerUp, 2d);

			return true;
		}


		protected override BaseAI CreateAI()
		{
			return null;
		}
		protected override Entity _Clone()
		{
			return new PowerUpOnigiri(ID, data, new Vector2(X, Y));
		}


		public override InventoryItems ItemType => InventoryItems.OnigiriPowerUp;
	}
}
