/*
 * An invisible, non-physical entity whose AISpawner creates pooled Spearman entities every
 * spawnSeconds, 3 by default. A 12-bit LFSR, seeded from the game seed and this entity's
 * FixedRngHash, spaces out each spawn time by 0 to 1 second. A spawn happens only while the
 * spawner is on screen and the placed spearman has floor and no collisions; otherwise the spearman
 * goes back to the pool and nothing is spawned.
 */
using RalsaFen.Maps;
using RalsaFen.Sprites;
using Franca;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
	public class CadetSpawner : Entity {
		private const int spawnRandomBits = 12;

		/// <summary>
		/// Dividing a 12-bit value by 4095 maps it onto 0 to 1.
		/// </summary>
		private static readonly double spawnRandomDiv = Math.Pow(2, spawnRandomBits) - 1;
		private static readonly uint spawnRandomMask = (uint)Math.Pow(2, spawnRandomBits) - 1;

		private double? spawnSeconds;
		private LFSR spawnRandom;

		public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
			return base.GatherFields(fields.Add(typeof(CadetSpawner).GetFields(PubPrivInst)));
		}

		/// <summary>
		/// Constructor is used when loading map from library
		/// </summary>
		public CadetSpawner(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

		public CadetSpawner(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.SpearmanSprite), data, pos) {
			ApplyPhysics = false;
			GravityScalar = 0;
			CanCollide = false;

			CanBeKilled = false;

			if(!ActivateOnLevelStart) {
				DeactivateIfNotNearby = true;
			}

			Visible = false;

			// The seed is masked to the register's 12 bits.
			spawnRandom = spawnRandom ?? new LFSR(spawnRandomBits);
			spawnRandom.Reset(spawnRandomBits, ((uint)Core.GetPseudoRandomGameSeed(FixedRngHash)) & spawnRandomMask);
		}

		public override void SetProperties(JVal json) {
			base.SetProperties(json);

			// A missing or non-numeric value leaves spawnSeconds null, so CreateAI uses 3 seconds.
			if(json.ContainsKey("spawnSeconds")) {
				if(json["spawnSeconds"].IsNumber) {
					spawnSeconds = (double)json["spawnSeconds"];
				}
			}
		}

		protected override BaseAI CreateAI() {
			return (new AISpawner(this, TimeSpan.FromSeconds(spawnSeconds ?? 3), CreateSpawnEntity) {
				//Spread out when the sprites spawn.
				GetTimeOffset = GetTimeOffset,
			});
		}

		private TimeSpan GetTimeOffset() {
			return TimeSpan.FromSeconds(spawnRandom.Shift() / spawnRandomDiv * 1);
		}

		protected virtual Entity CreateSpawnEntity(AISpawner spawner) {
			// Returning null spawns nothing this time.
			if(!IsOnScreen(this, 2, 2)) {
				return null;
			}

			double placementX = Spearman.PositionOffSide(this).X;
			Vector2 pos = new Vector2(placementX, Y);

			var spear = EntityPool.Get<Spearman>(data, pos);

			// Map is set before the floor and collision checks below.
			spear.Map = Map;

			// A placement that fails either floor check or overlaps something goes back to the
			// pool.
			if(!AIMeander.HasFloor(spear) || !AIMeander.HasFloor(spear, true) || Physics.HasCollisions(spear)) {
				EntityPool.Return(typeof(Spearman), spear);
				spear = null;
			}

			return spear;
		}

		protected override Entity _Clone() {
			return new CadetSpawner(ID, data, new Vector2(X, Y));
		}


		public override bool ApplyMovementPhysics { get { return false; } }

		public override int Points { get { return 0; } }

		public override bool IsEnemy { get { return false; } }
	}
}
