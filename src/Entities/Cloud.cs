/*
 * A pooled vehicle for the player to ride. Entering divides the player's X, Y and Z speeds by
 * three and ends jumping, and rendering always restores the starting mirror state. Update runs two
 * optional countdowns. When FlickerTime expires the cloud becomes invulnerable, and when
 * DespawnTime expires the nearest player is ejected if riding it and the cloud dies.
 * GetVehicleData writes Persists under the key that SetProperties reads back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	[PooledEntityType(4)]
	public class Cloud : Entity, IVehicle
	{
		/// <summary>
		/// Adds this type's fields found with PubPrivInst to the list, then lets the base add its
		/// own.
		/// </summary>
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(Cloud).GetFields(PubPrivInst)));
		}
		
		public bool StartedMirrored { get; set; }
		
		public override bool ApplyMovementPhysics => true;
		
		public Cloud(int id, JVal data, RectangleF area, bool mirror) : this(id, data, PositionFromArea(area), mirror) { }
		
		public Cloud(int id, JVal data, Vector2 pos, bool mirror) : base(id, Assets.Get<ISprite>(AssetType.KashaCloudSprite), data, pos)
		{
			ApplyPhysics = false;
			CanBeKilled = false;
			CanCollide = false;
			RenderOffset = (0, 4);
			Mirror = mirror;
			StartedMirrored = mirror;
		}

		public override void SetProperties(JVal json)
		{
			Pal = Palette.DefaultPalette;
			base.SetProperties(json);
			if (json.ContainsKey("IVehicle.Persists") && json["IVehicle.Persists"].IsBool)
				Persists = (bool)json["IVehicle.Persists"];
		}

		public Cloud(int id, JVal data, Vector2 pos) : this(id, data, pos, false) { }

		protected override BaseAI CreateAI() => null;
		
		protected override Entity _Clone() => new Cloud(ID, data, new Vector2(X, Y), StartedMirrored);

		public override void Die(bool fade)
		{
			Dead = true;
		}
		
		public override bool IsEnemy => false;
		
		VehicleType IVehicle.Type => VehicleType.Cloud;

		public ISprite GetSprite(PlayerState state, Player player) => null;
		public Vector2 ExitOffset => (0, 0.375);
		public bool FacePlayerDirOnExit => false;

		public bool ProtectsFrom(IDamageSource source) => false;

		public void OnEnter(Player player) {
			player.SpeedY /= 3;
			player.SpeedX /= 3;
			player.SpeedZ /= 3;
			player.Jumping = false;
		}

		public bool OnExit(Player player) {
			// A revive cloud dies on exit, is allowed back into the pool and returns false; other
			// clouds return true.
			if (IsReviveCloud) {
				Die(true);
				DoNotReturnToPool = false;
				return false;
			}

			return true;
		}

		public void OnRenderOccupant(Player player, SpriteBatch batch, Vector2 pos, SpriteDrawOrder order) {
			Mirror = StartedMirrored;
			var wasDead = Dead;
			Dead = false;
			// ExitOffset is given in tiles, so (0, 0.375) is scaled by Core.TileSize into render
			// units.
			base.Render(batch, pos + ExitOffset * Core.TileSize, order);
			Dead = wasDead;
		}
		
		public bool RenderPlayerStationary => true;

		public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order) {
			Mirror = StartedMirrored;
			base.Render(batch, pos, order);
		}

		public bool IsReviveCloud { get; set; }
		
		public bool Persists { get; set; }

		public void Flicker() {
			Invulnerable = true;
		}

		public override void Update()
		{
			base.Update();
			// Passing null makes a despawn look up the nearest player itself.
			Update(null);
		}
		
		public void Update(Player player) {
			if (HasTimeOut) {
				if (FlickerTime.HasValue) {
					FlickerTime -= Time.GameElapsed;
					if (FlickerTime <= TimeSpan.Zero) {
						FlickerTime = null;
						Flicker();
					}
				}

				if (DespawnTime.HasValue) {
					DespawnTime -= Time.GameElapsed;
					if (DespawnTime <= TimeSpan.Zero) {
						DespawnTime = null;
						// A player supplied by the caller is used as is; only a null triggers the
						// nearest-player search.
						player ??= Map.GetNearestPlayer(X, Y, double.MaxValue) as Player;
						if (player != null && player.Vehicle == this) {
							player.ExitVehicle(false);
						}
						Dead = true;
					}
				}
			}
		}

		public bool CanJumpExit => true;

		public JVal GetVehicleData() {
			if (Persists) {
				data = data.NullCoalesceObject();
				data["IVehicle.Persists"] = JVal.True;
			}
			return data;
		}
		
		public bool AllowBasicMelee => true;
		
		public TimeSpan? FlickerTime { get; set; }
		public TimeSpan? DespawnTime { get; set; }

		public bool HasTimeOut => FlickerTime.HasValue || DespawnTime.HasValue;
	}
}
