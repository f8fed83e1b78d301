/*
 * Moves a barrel rider right whenever it is on the ground. On the frame it first lands it doubles
 * its speed and schedules its death 1 ms later, so it dies on a following frame. While dying it
 * shows the jumping frame when moving up and the falling frame when moving down.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class AIBarrelRider : BaseAI
	{
		public AIBarrelRider(Entity parent) : base(parent) {
			DieAt = TimeSpan.Zero;
			speedScalar = Parent.SpeedScalar;
		}

		protected override IEnumerable<int> Routine() {
			while (true) {
				if (Parent.OnGround) {
					if (!Parent.WasOnGround) {
						DieAt = Time.Game + TimeSpan.FromSeconds(0.001);
						Parent.SpeedScalar = speedScalar * 2;
					}
					
					Parent.Move(InputDirection.Right);
				}

				// Zero means no death is scheduled; the strict comparison means the death check
				// fires only after game time passes the mark.
				if (DieAt != TimeSpan.Zero && DieAt < Time.Game) {
					Parent.Die();
				}

				yield return 1;
			}
		}

		public override ISpriteFrame GetTex(AnimState animState, bool carrying) {
			if (!Parent.Dying)
				return Parent.Sprite.GetMoving(animState, carrying);
			if (Parent.SpeedY <= 0)
				return Parent.Sprite.GetJumping(animState, carrying);
			return Parent.Sprite.GetFalling(animState, carrying);
		}

		private SpeedScalar speedScalar;
		private TimeSpan DieAt;
	}
}
