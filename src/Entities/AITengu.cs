/*
 * Moves the parent by meandering, or by repeated straight dives while Angry. Each dive zeroes
 * speed and gravity and waits out any emote. After an emote, the parent dives along its facing for
 * up to 0.33 s. Otherwise it waits 0.33 s of game time and aims at the nearest player, shoved by a
 * random 3-unit offset (6 in full stealth) when that player is stealthed and ignoreStealth is off.
 * A dive ends at its time limit or once the parent is the target distance plus 2 from its start.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Entities
{
	public class AITengu : BaseAI
	{
		AIMeander meander;
		Vector2 targetLoc;
		Vector2 heading;
		Random random;
		bool ignoreStealth;
		public bool Angry { get; set; }
		
		public AITengu(Entity parent, JVal data, bool ignoreStealth) : base(parent)
		{
			meander = new AIMeander(parent, false, data, 0);
			random = new RNG(parent.FixedRngHash);
			this.ignoreStealth = ignoreStealth;
		}
		protected override IEnumerable<int> Routine()
		{
			while (true) {
				if (Angry) {
					Parent.SpeedX = Parent.SpeedY = 0;
					Parent.PreserveSpeed = true;
					Parent.GravityScalar = 0;
					Parent.SpeedScalar = (1, 1);
					var wasEmoting = false;
					while (Parent.IsEmoting) {
						wasEmoting = true;
						yield return 1;
					}
					var startLoc = Parent.Position;
					if (!wasEmoting) {
						var zeroInTime = TimeSpan.Zero;
						while (zeroInTime.TotalSeconds < .33) {
							yield return 1;
							zeroInTime += Time.GameElapsed;
						}
						var target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
						if (target != null) {
							targetLoc = target.Position;
							if (target is Player player && player.Stealthed && !ignoreStealth) {
								var shove = Vector2.Random(random).Normalize() * 3;
								if (player.FullStealth && !ignoreStealth) shove *= 2;
								targetLoc += shove;
							}
						}
						// targetLoc is a field, so with no player found the previous target is
						// reused; Vector2.Zero means none was ever set.
						if (targetLoc == Vector2.Zero) {
							targetLoc = Parent.Position;
						}
					}
					else {
						targetLoc = Parent.Position;
						heading = Vector2.Zero;
					}

					double requiredDist;
					if (targetLoc == Parent.Position && heading == Vector2.Zero) {
						heading = Parent.Mirror ? -Vector2.UnitX : Vector2.UnitX;
						requiredDist = 0;
					}
					else {
						var offset = targetLoc - Parent.Position;
						// A zero offset reuses the previous dive's heading, which is already
						// scaled by 0.05.
						if (offset == Vector2.Zero) {
							offset = heading;
						}
						heading = offset.Normalize();
						requiredDist = offset.Length();
					}

					requiredDist += 2;
					var requiredDistSq = requiredDist * requiredDist;

					heading *= .05;
					TimeSpan travelTime = TimeSpan.Zero;
					var diveTime = TimeSpan.FromSeconds(wasEmoting ? .33 : 1);
					var traveledDistSq = 0d;
					// Falls back to the facing direction when normalizing produced non-finite
					// components.
					if (double.IsNaN(heading.X) || double.IsInfinity(heading.X) || double.IsNaN(heading.Y) || double.IsInfinity(heading.Y)) {
						heading = Parent.Mirror ? -Vector2.UnitX : Vector2.UnitX;
					}
					while (travelTime < diveTime && traveledDistSq < requiredDistSq) {
						Parent.SpeedX = heading.X;
						Parent.SpeedY = heading.Y;
						yield return 1;
						travelTime += Time.GameElapsed;
						traveledDistSq = (Parent.Position - startLoc).LengthSquared();
					}
				}
				else {
					meander.Tick();
				}
				yield return 1;
			}
		}

		public override void OnCollideH(RectangleF source)
		{
			if (Angry) return;
			meander.OnCollideH(source);
		}
	}
}
