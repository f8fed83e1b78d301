/*
 * A BangBlock that also springs. The first player to anchor on it spends it and triggers the AI's
 * Bonk, and every anchoring entity is handed to the spring AI as a rider. The spring height is
 * applied as a vertical offset from the spawn position, and AnchorMovement reports the change
 * since the previous tick so riders move with the block.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class AirBlock : BangBlock, ISpring
	{
		private Vector2 originalPos;
		public AirBlock(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
		{
		}

		public AirBlock(int id, JVal data, Vector2 pos) : base(id, data, pos)
		{
			Sprite = Assets.Get<ISprite>(AssetType.AirBlockSprite);
			originalPos = pos;
		}

		protected override Entity _Clone() => new AirBlock(ID, data, new Vector2(X, Y));

		protected override BaseAI CreateAI() => new AIAirBlock(this);

		public void SetSpringHeight(double springHeight, double springAlpha) {
			Position = originalPos + (0, springHeight);
		}

		public override bool Bonk(Entity player) {
			return false;
		}

		public void Despawn() {
			Dead = true;
		}

		public void AnchorTouched(Entity ent) {
		}

		public void Anchoring(Entity ent) {
			if (AI is not ISpringAI spring) return;
			if (!Spent && ent is Player { IsPlayer: true } player) {
				Spent = true;
				if (AI is IBangAI ai) {
					ai.Bonk(player);
				}
			}
			spring.Pressed(ent);
		}

		public Vector2 AnchorMovement {
			get {
				if (AI is not ISpringAI spring) return Vector2.Zero;
				return (0, spring.SpringHeight - spring.LastSpringHeight);
			}
		}

		public bool Crusher => false;

		public bool IsWallSticker => false;
	}
}
