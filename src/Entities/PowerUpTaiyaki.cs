/*
 * Pickup that raises the active state's second chance to ArcadeRevive, only when Kiri is the
 * active player.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
	public class PowerUpTaiyaki : PowerUp
	{
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(PowerUpTaiyaki).GetFields(PubPrivInst)));
		}



		public PowerUpTaiyaki(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
		public PowerUpTaiyaki(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.TaiyakiPowerUpSprite), data, pos) { }


		public override bool PickedUp(Player player)
		{
			Dead = true;

			// Returns false for any other player, or when the second chance is already
			// ArcadeRevive or higher; Dead is still set above, so a refused pickup is dead too.
			if (Core.GameState.ActivePlayer != PlayerType.Kiri || Core.GameState.ActiveState.SecondChance >= SecondChanceType.ArcadeRevive)
				return false;

			// Only reached below ArcadeRevive, so this always raises the value, and the sound
			// plays only on a real grant.
			Core.GameState.ActiveState.SecondChance = SecondChanceType.ArcadeRevive;
			Audio.PlaySound(AssetType.SfxPowerUp, 2d);

			return true;
		}


		protected override BaseAI CreateAI()
		{
			return null;
		}
		protected override Entity _Clone()
		{
			return new PowerUpTaiyaki(ID, data, new Vector2(X, Y));
		}


		public override InventoryItems ItemType => InventoryItems.TaiyakiPowerUp;
	}
}
