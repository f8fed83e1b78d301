/*
 * A pooled boulder that cannot be killed, ignores stomps, falls at 0.85 gravity and is worth 25
 * points. AIThrown resets an existing AISkull with the throw direction; otherwise it replaces the
 * AI through CreateAI and resets it only if that is an AISkull.
 */
using System.Collections.Generic;
using System.Reflection;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities {
	[PooledEntityType(16)]
	public class Boulder : Entity {
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
			return base.GatherFields(fields.Add(typeof(Boulder).GetFields(PubPrivInst)));
		}

		public Boulder(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

		public Boulder(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.BoulderSprite), data, pos) {
			CanBeKilled = false;
			GravityScalar = 0.85;
		}

		public override StompResult Stomped(StompEventInfo eventInfo) {
			return StompResult.None;
		}

		public void AIThrown(int direction) {
			var ai = AI as AISkull;
			if(ai != null) {
				ai.Reset(this, direction, true, data);
			} else {
				AI = CreateAI();

				ai = AI as AISkull;
				if(ai != null) {
					ai.Reset(this, direction, true, data);
				}
			}
		}

		/// <summary>
		/// A 12/16-tile square in pixels, centred on X with its bottom at Y; with a tile size of 16
		/// at (2, 3) it spans 26 to 38 across and 36 to 48 down.
		/// </summary>
		public override Rectangle GetHitbox() {
			const double width = 12 / 16d;
			const double height = 12 / 16d;

			return Rectangle.FromLTRB(Calc.Floor((X - width / 2) * Core.TileSize), Calc.Floor((Y - height) * Core.TileSize), Calc.Floor((X + width / 2) * Core.TileSize), Calc.Floor(Y * Core.TileSize));
		}



		/// <summary>
		/// An existing AIBoulder is reset and reused.
		/// </summary>
		protected override BaseAI CreateAI() {
			var ai = AI as AIBoulder;

			if(ai != null) {
				ai.Reset(this);

				return ai;
			}

			return new AIBoulder(this);
		}

		protected override Entity _Clone() {
			return new Boulder(ID, data, new Vector2(X, Y));
		}


		public override bool ApplyMovementPhysics { get { return false; } }
		public override int Points { get { return 25; } }
	}
}
