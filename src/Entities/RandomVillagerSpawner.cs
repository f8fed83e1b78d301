/*
 * Invisible, non-colliding entity that spawns RandomVillager entities on a timer through
 * AISpawner, each tagged with this spawner's ID as its PathID. Level data sets the interval and a
 * vertical spread. Each spawn's Y is offset by a value from an 8-bit LFSR seeded from
 * FixedRngHash, so the offsets follow a sequence fixed by that hash.
 */
using System;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class RandomVillagerSpawner : Entity
	{
		public RandomVillagerSpawner(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
		public RandomVillagerSpawner(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.CraneSprite), data, pos)
		{
			ApplyPhysics = false;
			GravityScalar = 0;
			CanCollide = false;
			CanBeKilled = false;
			// Spawners not active at level start are deactivated when out of range.
			if (!ActivateOnLevelStart)
				DeactivateIfNotNearby = true;

			Visible = false;

			// An existing LFSR is reused; Reset then reseeds it with the low 8 bits of
			// FixedRngHash.
			spawnRandom = spawnRandom ?? new LFSR(spawnRandomBits, 1);
			spawnRandom.Reset(spawnRandomBits, (uint)FixedRngHash & spawnRandomMask);
		}


		public override void SetProperties(JVal json)
		{
			base.SetProperties(json);

			if (json.ContainsKey("spawnSeconds"))
			{
				if (json["spawnSeconds"].IsNumber)
					spawnSeconds = (double)json["spawnSeconds"];
			}
			if (json.ContainsKey("vertSpawnRange"))
			{
				if (json["vertSpawnRange"].IsNumber)
					vertSpawnRange = (double)json["vertSpawnRange"];
			}
		}


		double? spawnSeconds;
		double vertSpawnRange;
		const int spawnRandomBits = 8;
		/// <summary>
		/// Both values are 255, the top of an 8-bit range.
		/// </summary>
		static readonly double spawnRandomDiv = Math.Pow(2, spawnRandomBits) - 1;
		static readonly uint spawnRandomMask = (uint)Math.Pow(2, spawnRandomBits) - 1;
		LFSR spawnRandom;


		protected override BaseAI CreateAI()
		{
			// Without a numeric spawnSeconds the interval defaults to 5 seconds.
			return new AISpawner(this, TimeSpan.FromSeconds(spawnSeconds ?? 5), CreateSpawnEntity)
			{
				SpawnAsPermanent = true
			};
		}
		protected virtual Entity CreateSpawnEntity(AISpawner spawner)
		{
			var spawnPos = Position;

			if (spawnRandom != null && vertSpawnRange != 0)
			{
				// Dividing by 255 and subtracting 0.5 centres the offset; a shift value of 255
				// with vertSpawnRange 4 gives rnd 0.5 and Y plus 2.
				var rnd = spawnRandom.Shift() / spawnRandomDiv;

				rnd -= 0.5;

				spawnPos = new Vector2(spawnPos.X, spawnPos.Y + (rnd * vertSpawnRange));
			}

			// Villagers come from the pool with this spawner's data and are tagged with its ID as
			// PathID.
			var villager = EntityPool.Get<RandomVillager>(data, spawnPos);
			villager.PathID = ID;
			return villager;
		}
		protected override Entity _Clone()
		{
			return new RandomVillagerSpawner(ID, data, new Vector2(X, Y));
		}


		public override bool ApplyMovementPhysics => false;
		public override int Points => 0;
		public override bool IsEnemy => false;
	}
}
