/*
 * Runs a big pango enemy through wander, curl, roll and uncurl. Spotting a player starts the curl,
 * and GetTex finishes it when the curl animation loops, which starts rolling. A horizontal
 * collision on the ground stops the roll and plays the curl animation again to uncurl. While
 * rolling, it leaves dust particles behind on solid ground.
 */
using System.Collections.Generic;
using RalsaFen.Particles;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities
{
	public class AIBigPango : BaseAI {
		public const double WanderSpeedScalar = 0.5;
		public const double RollSpeedScalar = 2.25;
		public const double WanderAnimScalar = 1;
		public const double RollAnimScalar = 0.67;

		public AIBigPango(Entity parent, double spotDist, double stealthEffectiveness, bool facingMatters) : base(parent) {
			wanderAI = new AIWander(Parent);
			this.spotDist = spotDist;
			this.facingMatters = facingMatters;
			this.stealthEffectiveness = stealthEffectiveness;
			speedScalar = Parent.SpeedScalar;
		}

		protected override IEnumerable<int> Routine() {
			rolling = false;
			curling = 0;
			Parent.SpeedScalar = new SpeedScalar(speedScalar.BaseScalar * WanderSpeedScalar, Parent.SpeedScalar.CustomScalar);

			while (true) {
				if (rolling) {
					// A new dust puff is spawned only after the previous one has died, and only on
					// the ground.
					if (particle.Value.Dead && Parent.OnGround) {
						// Always position the particle where we are *exactly* at,
						// ignore the direction we're going to move the next frame as that's
						// sometimes a bit too high up
						// (unfortunate side effect of this is that it looks like the visual
						// effect starts appearing midway into the trail it leaves behind)

						bool canSpawn = true;
						if (Parent.Map != null) {
							// Mirror means it is rolling left (see the Move below), so this tests
							// the tile a quarter unit behind and just below.
							double x = Parent.X + (Parent.Mirror ? .25 : -.25);
							double y = Parent.Y + 0.125;
							if (!Parent.Map.IsBlockingTile(x, y))
								canSpawn = false;
						}

						if (canSpawn) {
							Vector2 fix = Parent.Mirror ? new Vector2(0.5, 0) : new Vector2(-0.5, 0);
							particle = Core.SpawnParticle(AssetType.ParticleBigPangoDust, Parent.Position + fix, false, false, 30, Parent.Mirror);
						}
					}
					Parent.Move(Parent.Mirror ? InputDirection.Left : InputDirection.Right);
				} else if (curling == 0 && !Parent.IsEmoting) {
					Entity player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);
					// The player can only be spotted within a 45° cone.
					if (Spotter.CanSpot(Parent, player, spotDist, stealthEffectiveness, facingMatters, 45 * Calc.DegToRad)) {
						curling = 1;
						Parent.Emote(new EmoteAnim(EmoteAnim.Alert, 0.75, false, false));
					} else {
						wanderAI.Tick();
					}
				}

				yield return 1;
			}
		}

		private void FinishCurl() {
			Parent.ResetAnimation();
			if (curling > 0) {
				Roll();
			}
			curling = 0;
		}

		private void Roll() {
			rolling = true;
			Parent.SpeedScalar = new SpeedScalar(speedScalar.BaseScalar * RollSpeedScalar, Parent.SpeedScalar.CustomScalar);
			Parent.AnimSpeed = RollAnimScalar;
		}

		public void StopRolling() {
			rolling = false;
			// Setting curling to -1 makes GetTex play the curl animation again, and FinishCurl
			// then clears it to 0 without rolling.
			curling = -1;
			Parent.ResetAnimation();
			Parent.SpeedScalar = new SpeedScalar(speedScalar.BaseScalar * WanderSpeedScalar, Parent.SpeedScalar.CustomScalar);
			Parent.AnimSpeed = WanderAnimScalar;
			Parent.Emote(new EmoteAnim(EmoteAnim.Unalert, 1, false, false));
		}

		public override ISpriteFrame GetTex(AnimState animState, bool carrying) {
			if (Parent.Sprite == null)
				return null;

			ISpriteFrame tex = null;
			if (curling != 0) {
				// No frame is returned while the alert emote is showing, so the curl waits for the
				// emote to end.
				if (Parent.IsEmoting)
					return null;
				
				tex = Parent.Sprite.GetCurl(animState, carrying);
				if (animState.HasAnimLooped) {
					FinishCurl();
					// FinishCurl has set curling to 0, so this recursion returns the roll frame
					// (or null after an uncurl) and goes only one level deep.
					return GetTex(animState, carrying);
				}
			} else if (rolling) {
				tex = Parent.Sprite.GetRoll(animState, carrying);
			}
			return tex;
		}

		public override void OnCollideH(RectangleF source) {
			if (rolling && Parent.OnGround) {
				StopRolling();
			}
		}

		public bool Rolling {
			get {
				return rolling;
			}
		}

		private AIWander wanderAI;
		private double spotDist;
		private bool facingMatters;
		private double stealthEffectiveness;

		private SpeedScalar speedScalar;

		private int curling;
		private bool rolling;
		private ParticleRef particle;
	}
}
