/*
 * Moves the entity in a figure-eight around Origin: X follows a cosine of radius 2.5 tiles, Y a
 * sine at twice that rate. Routine first fast-forwards PatrolTime to a per-entity offset in 0.05 s
 * steps, resolving physics each step, then advances by game time each tick. Collisions and leaving
 * liquid with StayInWater shift Origin, so the loop carries on from where the entity was stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaFen.Maps;
using Franca;

namespace RalsaFen.Entities {
	public class AIPatrol : BaseAI {
		public const double TimeScalar = 1;

		/// <summary>
		/// One full loop takes 2π seconds at a TimeScalar of 1.
		/// </summary>
		public const double WrapValue = Math.PI * 2;

		/// <summary>Tile position from which the patrol is performed.</summary>
		public Vector2 Origin;

		public bool StartedMirrored;
		public TimeSpan PatrolTime;

		private Vector2 lastPos;
		private Vector2 expectedPos;

		public TimeSpan PatrolTimeOffset {
			get {
				IPatroller patrol = Parent as IPatroller;
				if(patrol == null) {
					return Parent.GetDefaultPatrolTimeOffset();
				}

				return patrol.PatrolTimeOffset;
			}
		}

		public bool StayInWater { get; set; }

		public AIPatrol(Entity parent) : base(parent) {
			Origin = parent.Position;
		}

		protected override IEnumerable<int> Routine() {
			PatrolTime = TimeSpan.Zero;
			StartedMirrored = Parent.Mirror;

			BonkSound bonk = BonkSound.None;

			// An offset of 3 seconds runs 60 steps; a dead or dying entity stops the pre-roll
			// early.
			while(PatrolTime < PatrolTimeOffset) {
				PatrolTime += TimeSpan.FromSeconds(0.05);
				MoveEntity();

				Physics.Resolve(Parent, Parent.Map, ref bonk);

				if(Parent.Dead || Parent.Dying) {
					break;
				}
			}

			while(true) {
				PatrolTime += Time.GameElapsed;
				MoveEntity();

				yield return 1;
			}
		}

		/// <summary>
		/// Probe offset for liquid checks, two-thirds of the sprite height upward; SizeY 3 gives
		/// -2.
		/// </summary>
		public static double GetWaterOffset(Entity parent) {
			double offset = 0;

			if(parent.Sprite != null) {
				offset = -parent.Sprite.SizeY / 1.5;
			}

			return offset;
		}

		private void MoveEntity() {
			const double ringRadius = 2.5;

			Parent.SpeedX = Parent.SpeedY = 0;

			double patrolTime = Calc.Mod(PatrolTime.TotalSeconds * TimeScalar, WrapValue);
			// The ±π/2 shift starts both cases at Origin.X; unmirrored, cos(t - π/2) = sin t moves
			// right first, and mirrored moves left first.
			double xTime = patrolTime + (Math.PI / (StartedMirrored ? 2 : -2) * TimeScalar);

			lastPos = Parent.Position;
			expectedPos = new Vector2(Origin.X + (Math.Cos(xTime) * ringRadius), Origin.Y + Math.Sin(patrolTime * 2));
			Parent.Position = expectedPos;

			if(StayInWater) {
				double offset = GetWaterOffset(Parent);

				// Leaving liquid first undoes the vertical step, moving Origin with it, and only
				// if still dry undoes the horizontal step.
				if((LiquidType)Physics.GetLiquidEnv(Parent, offset) == LiquidType.None) {
					double yDelta = expectedPos.Y - lastPos.Y;

					Origin = new Vector2(Origin.X, Origin.Y - yDelta);
					Parent.Position = expectedPos = new Vector2(expectedPos.X, expectedPos.Y - yDelta);

					if((LiquidType)Physics.GetLiquidEnv(Parent, offset) == LiquidType.None) {
						double xDelta = expectedPos.X - lastPos.X;

						Origin = new Vector2(Origin.X - xDelta, Origin.Y);
						Parent.Position = expectedPos = new Vector2(expectedPos.X - xDelta, expectedPos.Y);
					}
				}
			}

			if(Parent.CanMirror) {
				if(expectedPos.X != lastPos.X) {
					bool left = expectedPos.X < lastPos.X;

					if(left && !Parent.Mirror) {
						Parent.Flip();
					} else if(!left && Parent.Mirror) {
						Parent.Flip();
					}
				}
			}
		}

		/// <summary>
		/// The gap between the loop position and where physics left the entity is taken off Origin,
		/// so the next step continues from the blocked position.
		/// </summary>
		public override void OnCollideH(RectangleF source) {
			if(!Parent.CanCollide) { return; }

			Vector2 delta = expectedPos - Parent.Position;
			Origin -= delta;
			expectedPos = Parent.Position;
		}

		public override void OnCollideV(RectangleF source) {
			if(!Parent.CanCollide) { return; }

			Vector2 delta = expectedPos - Parent.Position;
			Origin -= delta;
			expectedPos = Parent.Position;
		}
	}
}
