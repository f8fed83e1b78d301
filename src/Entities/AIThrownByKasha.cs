/*
 * Carries the parent through a thrown arc. The routine waits for a direction, saves gravity,
 * collision and speed scalar, and launches the parent with collision off and SpeedY set negative.
 * It pushes the parent sideways each tick until it is inside the map with no hitbox point on a
 * blocking tile. Collision then returns and pushing continues until the parent lands, after which
 * the saved values are restored, it faces the nearest player and idles. Whenever the reset flag is
 * seen, the saved settings are restored and the routine starts over.
 */
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Entities
{
	public class AIThrownByKasha : BaseAI
	{
		private Direction direction;

		public AIThrownByKasha(Entity parent, int direction) : base(parent) {
			CanGarbageFreeReset = true;
			Reset(true, parent, direction);
		}
		
		public AIThrownByKasha(Entity parent, Direction direction) : base(parent){
			CanGarbageFreeReset = true;
			Reset(true, parent, direction);
		}
		
		public void Reset(Entity parent, int direction) {
			Reset(false, parent, direction);
		}
		
		public void Reset(Entity parent, Direction direction) {
			Reset(false, parent, direction);
		}
		
		/// <summary>
		/// Only the sign counts: -3 gives Left, 0 gives None and 5 gives Right.
		/// </summary>
		private void Reset(bool fromConstructor, Entity parent, int direction) {
			var dir = Direction.None;
			if (direction < 0) dir = Direction.Left;
			else if (direction > 0) dir = Direction.Right;
			Reset(fromConstructor, parent, dir);
		}
		
		private void Reset(bool fromConstructor, Entity parent, Direction direction) {
			// Only the public Reset overloads call Init; the constructors skip it.
			if (!fromConstructor) Init(parent);
			this.direction = direction;
		}
		protected override IEnumerable<int> Routine()
		{
			while (true) {
				reset = false;
				while (direction == Direction.None) {
					yield return 0;
					if (reset) break;
				}
				if (reset) continue;
				var grav = Parent.GravityScalar;
				var canCollide = Parent.CanCollide;
				var speed = Parent.SpeedScalar;

				Parent.CanCollide = false;
				Parent.SpeedY = -Physics.GetMaxAccel(Parent, 4);
				Parent.GravityScalar = 1;
				Parent.SpeedScalar = new SpeedScalar(1.67, 1);
				Parent.ApplyPhysics = true;
				
				do {
					// Losing the map or sprite ends the launch phase early.
					if (Parent.Map == null || Parent.Sprite == null)
						break;

					// Outside the map bounds no tile check is made, so the parent keeps moving
					// until it is back inside.
					if (Parent.X >= 0 && Parent.X < Parent.Map.Width && Parent.Y >= 0 && Parent.Y < Parent.Map.Height) {
						Parent.GetCollisionInfo(out Rectangle hitbox, out _, out _);

						var insideBlock = false;
						foreach (var point in hitbox.Points) {
							if (Parent.Map.IsBlockingTile(point.X + 0.5, point.Y + 0.5)) {
								insideBlock = true;
								break;
							}
						}
						if (!insideBlock) break;
					}
					
					if (direction == Direction.Left) {
						Parent.Move(InputDirection.Left);
					}
					else if (direction == Direction.Right) {
						Parent.Move(InputDirection.Right);
					}
					yield return 1;
				} while(!reset);
				if (reset) {
					Parent.CanCollide = canCollide;
					Parent.GravityScalar = grav;
					Parent.SpeedScalar = speed;
					continue;
				}

				// Collision returns before the fall so the parent can land, while gravity and
				// speed scalar keep their throw values until it is on the ground.
				Parent.CanCollide = canCollide;
				
				while (!Parent.OnGround) {
					if (direction == Direction.Left) {
						Parent.Move(InputDirection.Left);
					}
					else if (direction == Direction.Right) {
						Parent.Move(InputDirection.Right);
					}
					yield return 1;
					if (reset) break;
				}
				if (reset) {
					Parent.GravityScalar = grav;
					Parent.SpeedScalar = speed;
					continue;
				}
				
				Parent.GravityScalar = grav;
				Parent.SpeedScalar = speed;

				if (Parent.Map != null) {
					var nearestPlayer = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
					if (nearestPlayer != null) Parent.Face(nearestPlayer);
				}
				
				do {
					yield return 0;
				} while (!reset);
			}
		}
	}
}
