using System;
using System.Collections.Generic;
using System.Linq;
using RalsaFen.Maps;
using Franca.Audio;
using Franca;

namespace RalsaFen.Entities {
	/// <summary>
	/// Entity will accelerate towards target player
	/// </summary>
	public class AIChase : BaseAI, IChaseAI {
		public const int JumpUpDist = 3;
		/// <summary>
		/// Subordinates are rallied only when their X lies within this many tiles of the captain; Y
		/// is not checked.
		/// </summary>
		public const double MobDist = 10.1;

		/// <summary>
		/// Shared by every chaser, so an alert already playing is not restarted when several
		/// captains start chasing at once.
		/// </summary>
		private static ISoundInstance alertSoundInstance;

		/// <summary>
		/// Used in place of a null subordinate list, so the Contains check below never needs a null
		/// test.
		/// </summary>
		private static List<Type> emptySubordinateList = new List<Type>(0);

		private TimeSpan nextTurnTime;
		private TimeSpan lastJumpTime;

		private bool flip;

		private bool chasing;

		private RNG random;
		private double turnTolerance;
		private double baseTurnTolerance;

		private TimeSpan jumpDelay = TimeSpan.FromSeconds(2);

		private AssetType alertSound;

		private double spotDist;
		private bool facingMatters;
		private double stealthEffectiveness;

		private bool spotted = false;

		/// <param name="facingMatters">If false, an entity will run toward the target even if they are facing the opposite direction.</param>
		public AIChase(Entity parent, double spotDist, AssetType alertSound, double stealthEffectiveness, bool facingMatters = false) : base(parent) {
			this.spotDist = spotDist;
			this.alertSound = alertSound;
			this.facingMatters = facingMatters;
			this.stealthEffectiveness = stealthEffectiveness;

			random = new RNG(parent.FixedRngHash);

			// Random value in [0, 1) read once, so each entity turns at a slightly different
			// distance past the target.
			turnTolerance = random.NextDouble();
			baseTurnTolerance = turnTolerance;
			jumpDelay = TimeSpan.FromSeconds(2d);

			TurnToChase = true;
		}

		/// <summary>If true, this entity will call the Chase() method of IChaseAI subordinates within
		/// MobDist
		/// </summary>
		public bool IsCaptain { get { return (Parent as IChaser)?.IsCaptain ?? false; } }

		public bool Jump { get; set; }

		/// <summary>
		/// Distance in number of tiles away from Parent that a player must be to set Chasing = true.
		/// 
		/// Line of sight is not required; Regardless of if visual contact is established, an entity will always spot a player if they are within this distance.
		/// </summary>
		public double SpotDist { get { return spotDist; } }

		/// <summary>
		/// If true, and if there is a clear line of signt between Parent and a Player, then Parent must be facing towards the player for them to be spotted.
		/// <para>
		/// Parent will always spot a Player who is within <see cref="SpotDist"/>, regardless of player's 
		/// </para>
		/// </summary>
		public bool FacingMatters { get { return facingMatters; } }

		public Entity Target { get; protected set; }

		public bool TurnToChase { get; set; }

		/// <summary>
		/// If non-negative, the emote ID to play after spotting a player.
		/// </summary>
		public int SpotEmote { get; set; }

		bool IChaseAI.IsChasing { get { return chasing; } }

		/// <param name="isChaseOrigin">True, if this entity is about to begin their own chase and is the source/origin of the chase.</param>
		public void Chase(bool isChaseOrigin) {
			chasing = true;

			if(IsCaptain) {
				IChaser chaser = Parent as IChaser;
				// Subordinates are matched by runtime type, so any map entity of a listed type
				// within MobDist is rallied.
				var subs = chaser == null ? emptySubordinateList : chaser.Subordinates;

				// Only the entity that started the chase plays the alert; rallied allies call
				// Chase(false) and stay silent.
				if(isChaseOrigin && alertSound != AssetType.None) {
					if(alertSoundInstance == null || alertSoundInstance.State == AudioState.Stopped) {
						alertSoundInstance = Audio.PlaySound(alertSound);
					}
				}

				foreach(var ent in Parent.Map.Entities) {
					if(subs.Contains(ent.GetType()) && Math.Abs(ent.X - Parent.X) <= MobDist) {
						ent.Activate();
						IChaseAI chase = ent.AI as IChaseAI;
						// The IsChasing check stops two captains from calling each other's Chase
						// without end.
						if(chase != null && !chase.IsChasing) {
							chase.Chase(false);
						}
					}
				}
			}
		}

		protected override IEnumerable<int> Routine() {
			spotted = false;

			while(true) {
				Target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);

				if(Target != null) {
					if(flip) {
						Parent.Flip();
						flip = false;
					}

					Player plr = Target as Player;
					// Stealth can only stop a chase when stealthEffectiveness is positive, but the
					// turn tolerance still grows by 2 every tick the player stays hidden.
					if(plr != null && plr.FullStealth) {
						if(stealthEffectiveness > 0) {
							chasing = false;
							spotted = false;
						}
						turnTolerance += 2;
					} else {
						turnTolerance = baseTurnTolerance;
					}

					if(chasing) {
						if(TurnToChase && Time.Game >= nextTurnTime) {
							// The target must be more than 2 + turnTolerance tiles behind before a
							// flip, e.g. 2.4 tiles with a tolerance of 0.4; the next flip then
							// waits 1 to 2 seconds.
							if(!Parent.Mirror && Parent.X - Target.X > 2 + turnTolerance) {
								Parent.Flip();
								nextTurnTime = Time.Game + TimeSpan.FromSeconds(random.NextDouble() + 1);
							} else if(Parent.Mirror && Target.X - Parent.X > 2 + turnTolerance) {
								Parent.Flip();
								nextTurnTime = Time.Game + TimeSpan.FromSeconds(random.NextDouble() + 1);
							}
						}

						if(Parent.Mirror) {
							Parent.Move(InputDirection.Left);
						} else {
							Parent.Move(InputDirection.Right);
						}

						if(Jump) {
							// Jumps up to a target more than 1.5 tiles above and within JumpUpDist
							// horizontally. lastJumpTime is set up to a second into the future, so
							// the real gap between jumps is 2 to 3 seconds.
							if((Parent.Y - Target.Y) > 1.5 && Math.Abs(Target.X - Parent.X) < JumpUpDist && Parent.OnGround && Time.Game - lastJumpTime >= jumpDelay) {
								Parent.Jump(false, JumpStyle.Default);
								lastJumpTime = Time.Game + TimeSpan.FromSeconds(random.NextDouble() * 1);
							}

							if(Parent.OnGround) {
								if(ShouldJump(Target)) {
									Parent.Jump(false, JumpStyle.Default);
								}
							}
						}
					} else if(spotted) {
						// While the spot emote plays, the entity only faces the target; the chase
						// begins on the first tick after the emote ends.
						if(Parent.IsEmoting) {
							Parent.Face(Target);
							yield return 1;
						} else {
							Chase(true);
						}
					} else if(Spotter.CanSpot(Parent, Target, spotDist, stealthEffectiveness, facingMatters, 0)) {
						// A SpotEmote of zero or less starts the chase at once.
						if(SpotEmote <= 0) {
							Chase(true);
						} else {
							Parent.Emote(new Sprites.EmoteAnim(SpotEmote, 1, false, false));
							spotted = true;
						}
					}
				}

				yield return 1;
			}
		}

		/// <summary>
		/// True when there is no blocking tile in the JumpUpDist tiles from the leading edge down,
		/// or when a blocking tile sits within the first three ray steps toward a player ahead.
		/// </summary>
		private bool ShouldJump(Entity player) {
			Rectangle hitbox;
			RectangleF bounds, platform;

			Parent.GetCollisionInfo(out hitbox, out bounds, out platform);

			double y = Parent.Y;
			double x = Parent.Mirror ? bounds.Left : bounds.Right;

			bool shouldJump = true;
			// Checks rows Y, Y+1 and Y+2 below the leading edge; any blocking tile means ground
			// continues and no jump is needed.
			for(double i = y, max = y + JumpUpDist;i < max;i++) {
				if(Parent.Map.IsBlockingTile(x, i)) {
					shouldJump = false;
					break;
				}
			}

			if(shouldJump) { return true; }

			shouldJump = false;
			if(player != null) {
				// Only a player on the side the entity is facing can make it jump over a wall.
				if((Parent.Mirror && player.X < Parent.X) || (!Parent.Mirror && player.X > Parent.X)) {
					RayCaster.Ray ray = RayCaster.Cast(new Point(Calc.Floor(Parent.X), Calc.Floor(Parent.Y - 1)), new Point(Calc.Floor(player.X), Calc.Floor(player.Y - 1)));

					int rayLen = 0;

					foreach(var coord in ray) {
						// Tile centres are sampled by adding 0.5 to the integer ray coordinates.
						if(Parent.Map.IsBlockingTile(coord.X + 0.5, coord.Y + 0.5)) {
							shouldJump = true;
							break;
						}

						if(shouldJump) { break; }

						//Only need a couple tiles extra length to transition past box corners.
						rayLen++;
						if(rayLen >= 3) { break; }
					}
				}
			}

			return shouldJump;
		}
	}
}
