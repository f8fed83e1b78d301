/*
 * Holds the player character's melee and special moves as one shared set of state objects, each a
 * nested subclass of KiriAttack, which derives from EntityStateMachine. A frame's Input or Update
 * returns the next state, or null to stay in the current one; None is the neutral state. From
 * None, the base Input turns a recently pressed button plus a direction into a move, checked in a
 * fixed priority order. Each move's Enter sets up speed, hitbox, sound and particles. Its Update
 * keeps the move going until a time limit, landing or the melee ending, and its Exit restores
 * gravity and clamps leftover speed. Per-player timers and flags live on the entity, and each
 * special is marked spent with ConsumeSpecial.
 */
using Franca;
using RalsaFen.Particles;
using RalsaFen.Sprites;
using System;

namespace RalsaFen.Entities {
	public class KiriAttacks {

		/// <summary>
		/// Created on first read of Instance. The nested states keep only constants and a Parent
		/// reference, so every entity shares this one set and all per-player data stays on the
		/// entity.
		/// </summary>
		private static KiriAttacks singletonInstance;
		public static KiriAttacks Instance => singletonInstance ?? (singletonInstance = new KiriAttacks());
		/// <summary>
		/// Seconds after a basic attack's StartTime (game time) before BasicAttack.Input will
		/// accept a cancel into another move or a repeat.
		/// </summary>
		public const double BasicAttackPreCancelSeconds = 0.4;
		/// <summary>
		/// Immunity each special gives the struck target through AddImmunity when its melee hit
		/// lands.
		/// </summary>
		public const double OnHitImmunityDuration = 0.5;
		/// <summary>
		/// A press counts as buffered while Time.Real minus its pressed time is below this value.
		/// For example, a press at 2.00 s is still live at 2.09 s but not at 2.10 s.
		/// </summary>
		public const double BufferTimeSeconds = 0.1;
		public NoneAttack None;
		public BasicAttack Basic;
		public FollowUpAttack FollowUp;
		public ShoryukenAttack Shoryuken;
		public FullMetalGeta Stomp;
		public DiveKickAttack DiveKick;
		public GroundSlideMove GroundSlide;
		public EightWayAttack EightWay;
		public PostEightWayAttack PostEightWay;
		/// <summary>
		/// Moves the press time to -0.1 s. Time.Real - (-0.1) is then at least 0.1 whenever
		/// Time.Real is non-negative, so the press can no longer count as buffered. This stops one
		/// press from starting a second move on the next frame.
		/// </summary>
		public static void ClearInput(ref TimeSpan pressedTime) {
			pressedTime = -TimeSpan.FromSeconds(BufferTimeSeconds);
		}
		/// <summary>
		/// Builds all nine states once, each holding this container so its transitions can return
		/// sibling states such as Parent.None.
		/// </summary>
		public KiriAttacks() {
			None = new NoneAttack(this);
			Basic = new BasicAttack(this);
			FollowUp = new FollowUpAttack(this);
			Shoryuken = new ShoryukenAttack(this);
			Stomp = new FullMetalGeta(this);
			DiveKick = new DiveKickAttack(this);
			GroundSlide = new GroundSlideMove(this);
			EightWay = new EightWayAttack(this);
			PostEightWay = new PostEightWayAttack(this);
		}
		/// <summary>
		/// Shared base of every move. Its Input holds the start-a-move logic, used directly by
		/// NoneAttack and as the first step of BasicAttack.Input.
		/// </summary>
		public abstract class KiriAttack : EntityStateMachine {
			public KiriAttacks Parent { get; private set; }
			public KiriAttack(KiriAttacks parent) : base() {
				this.Parent = parent;
			}
			/// <summary>
			/// Faces the move toward the current horizontal speed: negative is left, positive is
			/// right, and zero keeps the current facing. While a melee is active, the attack is
			/// rebuilt with only its first constructor argument changed, using the same rule that
			/// sets Mirror; all other fields are copied. With no active melee, Mirror is set
			/// instead.
			/// </summary>
			public void OrientAttack(Player player) {
				if (player.MeleeAttack.Active) {
					if (player.SpeedX < 0) {
						player.MeleeAttack = new MeleeAttackInst(true, player.MeleeAttack.Hurtbox, player.MeleeAttack.HitstopFrames, player.MeleeAttack.Flags, player.MeleeAttack.StartTime, player.MeleeAttack.AnimSlot, player.MeleeAttack.AnimSpeed);
					} else if (player.SpeedX > 0) {
						player.MeleeAttack = new MeleeAttackInst(false, player.MeleeAttack.Hurtbox, player.MeleeAttack.HitstopFrames, player.MeleeAttack.Flags, player.MeleeAttack.StartTime, player.MeleeAttack.AnimSlot, player.MeleeAttack.AnimSpeed);
					}

				} else {
					if (player.SpeedX < 0) {
						player.Mirror = true;
					} else if (player.SpeedX > 0) {
						player.Mirror = false;
					}
				}
			}
			/// <summary>
			/// False for a null player or when the type's flag is already in SpecialsUsed. Each
			/// special's Enter calls ConsumeSpecial, so a special can't be repeated until something
			/// outside this class clears that flag.
			/// </summary>
			public bool CanDoSpecial(Kiri player, KiriSpecialType type) {
				return player != null && !player.SpecialsUsed.HasFlag(type);
			}
			/// <summary>
			/// Chooses the move to start, or returns null. A grab forces None. When standing, the
			/// order is EightWay, then Shoryuken (up), DiveKick (down, airborne), FollowUp
			/// (left/right) on the special button, then slide or stomp on alt+down, then a basic
			/// attack. When crouched, only the ground slide can start. Each branch clears the press
			/// it used.
			/// </summary>
			public override EntityStateMachine Input(Entity entity, AggregateMovement movement, InputType main, InputType alt, InputType special, ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				// A channel is buffered only if its input isn't None and its last press is within
				// BufferTimeSeconds of real time.
				var mainBuffered = main != InputType.None && (Time.Real - mainPressedTime).TotalSeconds < BufferTimeSeconds;
				var altBuffered = alt != InputType.None && (Time.Real - altPressedTime).TotalSeconds < BufferTimeSeconds;
				var specialBuffered = special != InputType.None && (Time.Real - specialPressedTime).TotalSeconds < BufferTimeSeconds;
				if (!entity.IsCrouched && !player.WasForceCrouched) {
					// Checked before the buffer test because EightWay starts when the held special
					// is released, not on a new press. CanInterrupt also writes EightWayMovement,
					// so this call has an effect even when it returns false.
					if (Parent.EightWay.CanInterrupt(entity, movement, special) && CanDoSpecial(player, KiriSpecialType.EightWay)) {
						return Parent.EightWay;
					}
					// With no live press, nothing else can start.
					if (!mainBuffered && !altBuffered && !specialBuffered ) {
						return null;
					}

					// The game-state flag unlocks the move, the SpecialsUsed flag limits it to one
					// use, and riding a vehicle blocks it. The two specials below use the same
					// gates.
					if (specialBuffered && movement.Up() && Core.GameState.HasFlag("KiriHasShoryuken")
						&& CanDoSpecial(player, KiriSpecialType.Shoryuken) && player.Vehicle == null) {
						ClearInput(ref specialPressedTime);
						return Parent.Shoryuken;
					}

					// Needs the player airborne, unlike Shoryuken and FollowUp.
					if (specialBuffered && movement.Down()
						&& !entity.OnGround && Core.GameState.HasFlag("KiriHasDiveKick")
						&& CanDoSpecial(player, KiriSpecialType.DiveKick) && player.Vehicle == null) {
						ClearInput(ref specialPressedTime);
						return Parent.DiveKick;
					}

					if (specialBuffered && movement.LeftRight() && Core.GameState.HasFlag("KiriHasOneTwoStrike")
						&& CanDoSpecial(player, KiriSpecialType.FollowUp) && player.Vehicle == null) {
						ClearInput(ref specialPressedTime);
						return Parent.FollowUp;
					}

					// Alt+down slides on the ground and stomps in the air. In liquid while
					// airborne, neither branch returns. The press is cleared, but the local
					// altBuffered stays true, so the check below starts a basic attack instead.
					if (altBuffered && movement.Down()
						&& !player.ButtSliding && player.Vehicle == null) {
						ClearInput(ref altPressedTime);
						if (entity.OnGround) {
							return Parent.GroundSlide;
						}

						if (!entity.InLiquid) {
							return Parent.Stomp;
						}
					}
					// Either alt or special makes a basic attack; the main button never starts a
					// move here. A vehicle allows this only if its AllowBasicMelee is set.
					if ((specialBuffered || altBuffered) && (player.Vehicle == null || player.Vehicle.AllowBasicMelee)) {
						if (altBuffered) {
							ClearInput(ref altPressedTime);
						}

						if (specialBuffered) {
							ClearInput(ref specialPressedTime);
						}

						return Parent.Basic;
					}
				} else if (altBuffered && movement.Down()
					&& !player.ButtSliding && entity.OnGround && player.Vehicle == null) {
					ClearInput(ref altPressedTime);
					return Parent.GroundSlide;
				}

				return null;
			}
		}

		/// <summary>
		/// Neutral state. It has no behaviour of its own, so while idle the base Input decides
		/// which move starts.
		/// </summary>
		public class NoneAttack : KiriAttack {
			public NoneAttack(KiriAttacks parent) : base(parent) { }
		}

		public class FullMetalGeta : KiriAttack {
			public FullMetalGeta(KiriAttacks parent) : base(parent) { }
			/// <summary>
			/// The stomp ignores all input and ends only through Update.
			/// </summary>
			public override EntityStateMachine Input(Entity entity, AggregateMovement movement, InputType main, InputType alt, InputType special, ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime) {
				return null;
			}
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				// Makes sure the fall starts at least this fast (positive Y is downward here).
				// Math.Max keeps a faster fall already under way.
				var speed = Physics.MaxGrav * player.GravityScalar / Physics.TicksPerFrame;
				player.SpeedY = Math.Max(player.SpeedY, speed);
				// Paired with StopGetaStomp in Exit, so any way out of this state ends the stomp.
				player.StartGetaStomp();
			}
			public override void Exit(Entity entity) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				player.StopGetaStomp();
			}
			/// <summary>
			/// Stops the stomp on touching ground, sliding on a wall or entering liquid. It also
			/// stops when grabbed or mounted on a vehicle.
			/// </summary>
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Player player = entity as Player;
				if (player != null) {
					if (player.OnGround || player.WallSliding || player.InLiquid) {
						// Stop bouncing when on the ground;
						return Parent.None;
					}
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null) {
					return Parent.None;
				}
				return null;
			}
		}
	
		/// <summary>
		/// Chained basic strike. It stays active while its melee lasts, and repeats are allowed
		/// after BasicAttackPreCancelSeconds.
		/// </summary>
		public class BasicAttack : KiriAttack {

			public BasicAttack(KiriAttacks parent) : base(parent) { }
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				// Picks the animation slot. When swimming, slots 7 and 0 alternate. On a fresh
				// entry at sprint speed, slot 0 is used. Otherwise slots 3 or 4 go to 5, 0 goes to
				// 7, 7 goes to 0, and anything else goes to 3. Repeated strikes therefore
				// alternate 3 and 5, and FollowUp's Enter maps 3 to 4 and the others to 6.
				if (player.Swimming) {
					if (player.OneTwoStrikeAnim == 7) {
						player.OneTwoStrikeAnim = 0;
					} else {
						player.OneTwoStrikeAnim = 7;
					}
				} else {
					// Sprint speed here means Sprinting, or KiSpeed at 80% of SprintThreshold or
					// more; for example, a threshold of 10 needs a KiSpeed of at least 8.
					// Re-entering from BasicAttack skips this, so the chain continues.
					if (!(enterFrom is BasicAttack) && (player.Sprinting || player.KiSpeed >= player.SprintThreshold * 0.8)) {
						player.OneTwoStrikeAnim = 0;
					} else {
						switch (player.OneTwoStrikeAnim) {
							case 3:
							case 4:
								player.OneTwoStrikeAnim = 5;
								break;
							default:
								player.OneTwoStrikeAnim = 3;
								break;
							case 0:
								player.OneTwoStrikeAnim = 7;
								break;
							case 7:
								player.OneTwoStrikeAnim = 0;
								break;
						}
					}
				} 
				player.Melee(new Rectangle(0, 1, 32, 24), 10, MeleeAttackFlags.None, player.OneTwoStrikeAnim, 1);
				Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(0.9), false);
			}

			/// <summary>
			/// A melee hit while airborne resets the jump counter. This, like the same handler in
			/// each special, only reacts to DamageType.MeleeAttack.
			/// </summary>
			public override void OnDamageEntity(Entity source, Entity target, DamageType type) {
				Kiri player = source as Kiri;
				if (player == null) {
					return;
				}
				if (type != DamageType.MeleeAttack) {
					return;
				}
				if (!source.OnGround) {
					player.ResetJumpCounter();
				}
			}

			/// <summary>
			/// EightWay can interrupt at any time. Other moves wait until the melee has ended or
			/// has run for 0.4 s of game time; for example, a strike started at 10.0 s can be
			/// cancelled from 10.4 s.
			/// </summary>
			public override EntityStateMachine Input(Entity entity, AggregateMovement movement, InputType main, InputType alt, InputType special, ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime) {
				var mainBuffered = main != InputType.None && (Time.Real - mainPressedTime).TotalSeconds < BufferTimeSeconds;
				var altBuffered = alt != InputType.None && (Time.Real - altPressedTime).TotalSeconds < BufferTimeSeconds;
				var specialBuffered = special != InputType.None && (Time.Real - specialPressedTime).TotalSeconds < BufferTimeSeconds;
				Kiri player = entity as Kiri;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (Parent.EightWay.CanInterrupt(entity, movement, special) && CanDoSpecial(player, KiriSpecialType.EightWay)) {
					return Parent.EightWay;
				}
				if (!player.MeleeAttack.Active ||
					player.MeleeAttack.Active && Time.Game - player.MeleeAttack.StartTime >= TimeSpan.FromSeconds(BasicAttackPreCancelSeconds)) {
					if (!player.IsCrouched && !player.WasForceCrouched) {
						EntityStateMachine next;
						// Runs the base selection first, so specials win over a repeated basic
						// strike.
						if ((next = base.Input(entity, movement, main, alt, special, ref mainPressedTime, ref altPressedTime, ref specialPressedTime)) != null) {
							return next;
						}
						if (specialBuffered) {
							if (player.Vehicle == null || player.Vehicle.AllowBasicMelee) {
								ClearInput(ref specialPressedTime);
								return Parent.Basic;
							}
						} else if (altBuffered) {
							if (player.Vehicle == null || player.Vehicle.AllowBasicMelee) {
								ClearInput(ref altPressedTime);
								return Parent.Basic;
							}
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Ends the state as soon as the melee is no longer active. It also ends when grabbed,
			/// or when the vehicle disallows basic melee.
			/// </summary>
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Player player = entity as Player;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null && !player.Vehicle.AllowBasicMelee) {
					return Parent.None;
				}
				return player.MeleeAttack.Active ? null : Parent.None;
			}
		}
		
		/// <summary>
		/// Horizontal dash strike used on special+left/right. Gravity is held at zero while its
		/// melee is active.
		/// </summary>
		public class FollowUpAttack : KiriAttack {
			public const string FlagName = "KiriHasOneTwoStrike";
			public const double ChargeSeconds = 0.5;
			public const double ChargeSpeedScalar = 1.00;
			const double defaultAnimDuration = 0.7208762;
			public FollowUpAttack(KiriAttacks parent) : base(parent) { }
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				// Continues the basic chain's pose: slot 3 becomes 4, and any other slot becomes
				// 6.
				switch (player.OneTwoStrikeAnim) {
					case 3: player.OneTwoStrikeAnim = 4; break;
					case 5: default: player.OneTwoStrikeAnim = 6; break;
				}
				player.GravityScalar = 0;
				// The final argument is the animation constant doubled, and the same hitbox as the
				// basic strike is used.
				player.Melee(new Rectangle(0, 1, 32, 24), 10, MeleeAttackFlags.None, player.OneTwoStrikeAnim, defaultAnimDuration * 2.0);
				player.ConsumeSpecial(KiriSpecialType.FollowUp);
				player.Jumping = false;
				Charge(player);
				Audio.PlaySound(AssetType.SfxBladeDash, 2, Player.GetRandomPitch(1.2), false);
			}
			/// <summary>
			/// Restores normal gravity, ends the melee, and clamps horizontal speed to the normal
			/// run maximum so the dash speed doesn't carry over.
			/// </summary>
			public override void Exit(Entity entity) {
				Player player = entity as Player;
				if (player == null) {
					return;
				}
				player.GravityScalar = 1;
				player.CancelMeleeAttack();
				var maxSpeed = Physics.GetMaxAccel(player, player.KiSpeedRunScalar);
				player.SpeedX = Calc.Clamp(player.SpeedX, -maxSpeed, maxSpeed);
			}
			public override void OnDamageEntity(Entity source, Entity target, DamageType type) {
				Kiri player = source as Kiri;
				if (player == null) {
					return;
				}
				if (type != DamageType.MeleeAttack) {
					return;
				}
				source.AddImmunity(target, TimeSpan.FromSeconds(OnHitImmunityDuration));
				if (!source.OnGround) {
					player.ResetJumpCounter();
				}
			}
			public override EntityStateMachine Input(Entity entity, AggregateMovement movement, InputType main, InputType alt, InputType special, ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime) {
				return null;
			}
			/// <summary>
			/// While the melee lasts, each frame forces full run speed in the facing direction and
			/// zeroes vertical and Z speed, so the dash flies level. When the melee ends, the state
			/// returns to None.
			/// </summary>
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Player player = entity as Player;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null) {
					return Parent.None;
				}
				if (!player.MeleeAttack.Active) {
					return Parent.None;
				}
				// ChargeSpeedScalar is 1.00, so the dash runs at exactly the current run maximum.
				var maxSpeed = Physics.GetMaxAccel(player, player.KiSpeedRunScalar * ChargeSpeedScalar);
				player.Ground(false);
				player.GravityScalar = 0;
				player.SpeedY = 0;
				player.SpeedX = player.Mirror ? -maxSpeed : maxSpeed;
				player.SpeedZ = 0;
				OrientAttack(player);
				return null;
			}
			private void Charge(Player player) {
			}
			public override bool CanJump(Entity entity) {
				return false;
			}
		}

		/// <summary>
		/// Rising strike used on special+up. It launches upward and ends at the top of the rise.
		/// </summary>
		public class ShoryukenAttack : KiriAttack {
			public const string FlagName = "KiriHasShoryuken";
			public const double JumpSpeedScalar = 2.00;
			public const double HorizontalSpeedScalar = 0.33;
			public const double ConservedHorizontalMomentum = 0.50;
			public const double ConservedVerticalMomentum = 0.25;
			public ShoryukenAttack(KiriAttacks parent) : base(parent) { }
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				// Uses a taller hitbox raised above the feet (slot 8). The slam particle appears
				// only when launched from the ground.
				player.Melee(new Rectangle(-5, 10, 36, 28), 10, MeleeAttackFlags.None, 8, 1.5);
				if (player.OnGround) {
					Core.SpawnParticle(AssetType.ParticleSlam, player.Position, Palette.DefaultPalette, false, false);
				}
				player.AddAttackParticle(new TrackedParticle(true, Core.SpawnParticle(AssetType.ParticleKiriShoryuken, player.Position, true, false, 16.67, player.Mirror)));
				// Horizontal launch speed is one third of the run maximum.
				var maxSpeed = Physics.GetMaxAccel(player, player.KiSpeedRunScalar);
				maxSpeed *= HorizontalSpeedScalar;
				// Upward launch speed (negative Y is up). If the player is already rising faster,
				// a quarter of the extra is kept. For example, a SpeedY of -0.35 gives -0.15375 +
				// (-0.19625 × 0.25) ≈ -0.2028.
				var speedY = -0.15374999999999997;
				if (player.SpeedY < speedY) {
					speedY += (player.SpeedY - speedY) * ConservedVerticalMomentum;
				}
				// Leaves the ground before setting SpeedY, so the launch isn't lost to ground
				// contact.
				player.Ground(false);
				player.SpeedY = speedY;
				player.ConsumeSpecial(KiriSpecialType.Shoryuken);
				player.Jumping = false;
				// Horizontal speed is pushed toward the facing side. If the player is already
				// moving faster that way, half the excess is kept: with a cap of 0.1 and a SpeedX
				// of 0.3, the result is 0.1 + 0.2 × 0.5 = 0.2. Slower or backward motion is
				// replaced by the cap.
				if (player.Mirror) {
					maxSpeed = -maxSpeed;
					if (player.SpeedX < maxSpeed) {
						player.SpeedX = maxSpeed + (player.SpeedX - maxSpeed) * ConservedHorizontalMomentum;
					} else {
						player.SpeedX = maxSpeed;
					}
				} else {
					if (player.SpeedX > maxSpeed) {
						player.SpeedX = maxSpeed + (player.SpeedX - maxSpeed) * ConservedHorizontalMomentum;
					} else {
						player.SpeedX = maxSpeed;
					}
				}
				OrientAttack(player);
				Audio.PlaySound(AssetType.SfxRisingStrike, 2, Player.GetRandomPitch(1.35), false);
			}
			/// <summary>
			/// Jumping is set only if the player is still rising on exit.
			/// </summary>
			public override void Exit(Entity entity) {
				Player player = entity as Player;
				if (player == null) {
					return;
				}
				player.Jumping = player.SpeedY < 0;
			}
			public override void OnDamageEntity(Entity source, Entity target, DamageType type) {
				Kiri player = source as Kiri;
				if (player == null) {
					return;
				}
				if (type != DamageType.MeleeAttack) {
					return;
				}
				source.AddImmunity(target, TimeSpan.FromSeconds(OnHitImmunityDuration));
				if (!source.OnGround) {
					player.ResetJumpCounter();
				}
			}
			/// <summary>
			/// Ends at the apex, once SpeedY is no longer negative, or when the melee ends, is
			/// grabbed or is mounted on a vehicle.
			/// </summary>
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Player player = entity as Player;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null) {
					return Parent.None;
				}
				if (!player.MeleeAttack.Active || player.SpeedY >= 0) {
					return Parent.None;
				}
				return null;
			}
			public override EntityStateMachine Input(Entity entity, AggregateMovement movement, InputType main, InputType alt, InputType special, ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime) {
				return null;
			}
			public override bool OnCollideH(Entity entity, RectangleF rect, Direction blockDirection) {
				return true;
			}
			public override bool CanJump(Entity entity) {
				return false;
			}
		}

		/// <summary>
		/// Downward diagonal kick used on special+down in the air. It lasts until landing, the
		/// melee lapses, or ChargeSeconds of accumulated time.
		/// </summary>
		public class DiveKickAttack : KiriAttack {
			public const string FlagName = "KiriHasDiveKick";
			public const double ChargeSeconds = 1.00;
			public const double ChargeSpeedScalar = 1.15;
			public DiveKickAttack(KiriAttacks parent) : base(parent) { }
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				// DiveKickTime is kept on the player and restarted here, so Update can cap the
				// move at ChargeSeconds.
				player.Melee(new Rectangle(-6, 0, 20, 17), 10, MeleeAttackFlags.None, 9, 1.2);
				player.DiveKickTime = TimeSpan.Zero;
				player.ConsumeSpecial(KiriSpecialType.DiveKick);
				OrientAttack(player);
				Audio.PlaySound(AssetType.SfxDiveKick, 2, Player.GetRandomPitch(1), false);
			}
			/// <summary>
			/// On leaving, horizontal speed is clamped to the non-sprint run maximum.
			/// </summary>
			public override void Exit(Entity entity) {
				Player player = entity as Player;
				if (player == null) {
					return;
				}
				var maxSpeed = Physics.GetMaxAccel(player, player.GetRunScalar(false));
				player.SpeedX = Calc.Clamp(player.SpeedX, -maxSpeed, maxSpeed);
			}
			/// <summary>
			/// When a melee swing ends, a new swing starts with the wider basic-attack box and the
			/// same slot, so the kick keeps hitting until Update ends it.
			/// </summary>
			public override void OnMeleeAttackEnded(Entity entity, MeleeAttackInst attack) {
				Player player = entity as Player;
				if (player == null) {
					return;
				}
				player.Melee(new Rectangle(0, 1, 32, 24), 10, MeleeAttackFlags.None, 9, 1.2);
				OrientAttack(player);
			}
			public override void OnDamageEntity(Entity source, Entity target, DamageType type) {
				Kiri player = source as Kiri;
				if (player == null) {
					return;
				}
				if (type != DamageType.MeleeAttack) {
					return;
				}
				source.AddImmunity(target, TimeSpan.FromSeconds(OnHitImmunityDuration));
				if (!source.OnGround) {
					player.ResetJumpCounter();
				}
			}
			/// <summary>
			/// Landing cancels the melee before returning to None, so the kick's hitbox doesn't
			/// linger on the ground.
			/// </summary>
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null) {
					return Parent.None;
				}
				if (player.OnGround) {
					player.CancelMeleeAttack();
					return Parent.None;
				}
				if (!player.MeleeAttack.Active) {
					return Parent.None;
				}
				player.DiveKickTime += elapsed;
				if (player.DiveKickTime >= TimeSpan.FromSeconds(ChargeSeconds)) {
					return Parent.None;
				}
				// Sets the same magnitude on both axes (1.15 × run max), which gives a 45°
				// downward dive in the facing direction.
				var maxSpeed = Physics.GetMaxAccel(player, player.KiSpeedRunScalar * ChargeSpeedScalar);
				player.Ground(false);
				player.SpeedY = maxSpeed;
				player.SpeedX = player.Mirror ? -maxSpeed : maxSpeed;
				OrientAttack(player);
				return null;
			}
			/// <summary>
			/// Only EightWay can interrupt the dive kick.
			/// </summary>
			public override EntityStateMachine Input(Entity entity, AggregateMovement movement, InputType main, InputType alt, InputType special, ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (Parent.EightWay.CanInterrupt(entity, movement, special) && CanDoSpecial(entity as Kiri, KiriSpecialType.EightWay)) {
					return Parent.EightWay;
				}
				return null;
			}
			public override bool CanJump(Entity entity) {
				return false;
			}
		}
		
		/// <summary>
		/// Crouched ground slide. It lasts up to Duration, ends early if facing flips, and can be
		/// jumped out of.
		/// </summary>
		public class GroundSlideMove : KiriAttack {
			static readonly TimeSpan Duration = TimeSpan.FromSeconds(0.35);
			public GroundSlideMove(KiriAttacks parent) : base(parent) { }
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				// Uses the default run scalar, not the player's current one, so slide speed
				// doesn't depend on built-up speed.
				var maxSpeed = Physics.GetMaxAccel(player, Player.DefaultKiSpeedRunScalar);
				player.IsCrouched = true;
				player.SpeedX = player.Mirror ? -maxSpeed : maxSpeed;
				player.SlideTime = TimeSpan.Zero;
				// Records the facing at the start. Update ends the slide once Mirror differs from
				// it.
				player.SlideMirrored = player.Mirror;
				SlideEmote(player);
				Audio.PlaySound(AssetType.SfxGroundSlide, 2, Player.GetRandomPitch(1.0, BufferTimeSeconds), false);
			}
			private void SlideEmote(Player player) {
				if (player == null) {
					return;
				}
				player.Emote(new EmoteAnim(10, 1.5));
			}
			/// <summary>
			/// Resets the second SpeedScalar component to 1 while keeping the base, and clears the
			/// slide emote.
			/// </summary>
			public override void Exit(Entity entity) {
				Player player = entity as Player;
				if (player == null) {
					return;
				}
				player.SpeedScalar = new SpeedScalar(player.SpeedScalar.BaseScalar, 1);
				player.Emote(default(EmoteAnim));
			}
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null) {
					return Parent.None;
				}
				// Time adds up per player. At about 16 ms per frame, the slide ends on the 22nd
				// frame (22 × 16 = 352 ms ≥ 350 ms).
				player.SlideTime += elapsed;
				if (player.SlideTime >= Duration || player.Mirror != player.SlideMirrored) {
					return Parent.None;
				}
				// Crouch is set again each frame, and the emote restarts if it has finished before
				// the slide.
				player.IsCrouched = true;
				if (!player.IsEmoting) {
					SlideEmote(player);
				}
				return null;
			}

			public override EntityStateMachine Input(Entity entity, AggregateMovement movement, InputType main, InputType alt, InputType special, ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return null;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (Parent.EightWay.CanInterrupt(entity, movement, special) && CanDoSpecial(entity as Kiri, KiriSpecialType.EightWay)) {
					return Parent.EightWay;
				}
				if (main == InputType.Down) { // allow canceling with down
					return Parent.None;
				}
				return null;
			}
			public override bool OnCollideH(Entity entity, RectangleF rect, Direction blockDirection) {
				return true;
			}
			/// <summary>
			/// Unlike the attacks, the slide allows a jump.
			/// </summary>
			public override bool CanJump(Entity entity) {
				return true;
			}
		}

		/// <summary>
		/// Directional dash. The player holds special, picks a direction, and the dash fires on
		/// release at sprint speed; it flies straight for ChargeSeconds and can then go into
		/// PostEightWay.
		/// </summary>
		public class EightWayAttack : KiriAttack {
			public const string FlagName = "KiriHasEightWay";
			public const double SpecialHeldSeconds = 0.25;
			public const double ChargeSeconds = 0.5;
			public const double ChargeSpeedScalar = 2.00;
			public const double MaxTimeSlow = 0.75;
			public const double TimeSlowScalar = 3.00;
			public const double PickDirectionSeconds = 3.00;
			public EightWayAttack(KiriAttacks parent) : base(parent) { }

			/// <summary>
			/// All of these must hold: the game-state flag is set, special has been held at least
			/// 0.25 s, EightWayUpTime is under 3 s, and the special is unused. The player must also
			/// be on the ground or not crouched, and fast enough. Fast enough means EightWayUpTime
			/// is already running, or KiSpeed + 0.1 is at least SprintThreshold while not skidding;
			/// for example, a threshold of 5 accepts a KiSpeed of 4.9.
			/// </summary>
			private bool CheckFlagInputAndSpeed(Kiri player) {
				if (!Core.GameState.HasFlag(FlagName)) {
					return false;
				}
				var fastEnough = player.EightWayUpTime > TimeSpan.Zero || ((player.KiSpeed + BufferTimeSeconds) >= player.SprintThreshold && !player.Skidding);
				return player != null &&
					player.SpecialHeldTime >= TimeSpan.FromSeconds(SpecialHeldSeconds) &&
					player.EightWayUpTime < TimeSpan.FromSeconds(PickDirectionSeconds) &&
					fastEnough &&
					CanDoSpecial(player, KiriSpecialType.EightWay) &&
					(player.OnGround || (!player.IsCrouched && !player.WasForceCrouched));
			}

			/// <summary>
			/// A straight down direction while grounded is rejected, because a grounded dash would
			/// go into the floor.
			/// </summary>
			private bool IsDirectionDisabled(Entity entity, AggregateMovement movement) {
				return entity != null && entity.OnGround && movement == AggregateMovement.Down;
			}

			/// <summary>
			/// True only on the frame special reads None, that is, after release, while a direction
			/// is stored in EightWayInput. The chosen or cleared direction is copied into
			/// EightWayMovement, which Charge, SetSpeed and Update read later.
			/// </summary>
			public bool CanInterrupt(Entity entity, AggregateMovement movement, InputType special) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return false;
				}
				if (player.IsGrabbed || player.Vehicle != null) {
					return false;
				}
				if (IsDirectionDisabled(entity, movement)) {
					return false;
				}
				if (player.EightWayInput == AggregateMovement.None) {
					return false;
				}
				if (player.IsEightWay) {
					return false;
				}
				bool result = CheckFlagInputAndSpeed(player) && special == InputType.None;
				player.EightWayMovement = result ? player.EightWayInput : AggregateMovement.None;
				return result;
			}
			/// <summary>
			/// The same checks as CanInterrupt, but while special is still held and a direction is
			/// given. This is the phase in which a direction arrow is shown.
			/// </summary>
			public bool ShowArrow(Entity entity, AggregateMovement movement, InputType special) {
				if (IsDirectionDisabled(entity, movement)) {
					return false;
				}
				return CheckFlagInputAndSpeed(entity as Kiri) && special != InputType.None && movement != AggregateMovement.None;
			}
			/// <summary>
			/// Chooses the slot and hitbox for the stored direction. Left and right share one pose,
			/// as do the up diagonals and the down diagonals, since OrientAttack mirrors them. An
			/// unmatched direction keeps anim at -1, so no melee starts.
			/// </summary>
			private void Charge(Kiri player) {
				if (player == null) {
					return;
				}
				int anim = -1;
				Rectangle hitbox = Rectangle.Empty;
				switch (player.EightWayMovement) {
					case AggregateMovement.Left:
					case AggregateMovement.Right:
						anim = 12;
						hitbox = new Rectangle(0, 0, 36, 22);
						break;
					case AggregateMovement.Up:
						anim = 15;
						hitbox = new Rectangle(-8, 16, 22, 32);
						break;
					case AggregateMovement.Down:
						anim = 16;
						hitbox = new Rectangle(-8, -2, 22, 32);
						break;
					case AggregateMovement.Left | AggregateMovement.Up:
					case AggregateMovement.Right | AggregateMovement.Up:
						anim = 13;
						hitbox = new Rectangle(0, 11, 28, 24);
						break;
					case AggregateMovement.Left | AggregateMovement.Down:
					case AggregateMovement.Right | AggregateMovement.Down:
						anim = 14;
						hitbox = new Rectangle(0, -2, 28, 24);
						break;
				}
				if (anim >= 0) {
					player.Melee(hitbox, 10, MeleeAttackFlags.None, anim, 1.2);
					player.ForceMaxKiSpeed(false);
				}
			}
			/// <summary>
			/// Relies on EightWayMovement having been set by CanInterrupt. Charge runs before
			/// SetSpeed so the melee is active when OrientAttack reads it.
			/// </summary>
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				player.GravityScalar = 0;
				player.EightWayTime = TimeSpan.Zero;
				player.ConsumeSpecial(KiriSpecialType.EightWay);
				player.TimeSlow = 0;
				player.Jumping = false;
				Charge(player);
				var particle = Core.SpawnParticle(AssetType.ParticleKiriEightway, player.Position, true, false, 30.0);
				player.AddAttackParticle(new TrackedParticle(false, particle));
				// Orients the effect particle by direction. The down diagonals take the opposite
				// Mirror from the up diagonals and are raised by half a unit.
				switch (player.EightWayMovement) {
					case AggregateMovement.Right: particle.Value.Animation = AnimType.Idle; particle.Value.Mirror = false; break;
					case AggregateMovement.Left: particle.Value.Animation = AnimType.Idle; particle.Value.Mirror = true; break;
					case AggregateMovement.Up: particle.Value.Animation = AnimType.Jumping; particle.Value.Mirror = false; break;
					case AggregateMovement.Down: particle.Value.Animation = AnimType.Jumping; particle.Value.Mirror = false; break;
					case AggregateMovement.Left | AggregateMovement.Up: particle.Value.Animation = AnimType.Rise; particle.Value.Mirror = true; break;
					case AggregateMovement.Right | AggregateMovement.Up: particle.Value.Animation = AnimType.Rise; particle.Value.Mirror = false; break;
					case AggregateMovement.Left | AggregateMovement.Down: particle.Value.Animation = AnimType.Rise; particle.Value.Mirror = false; particle.Value.Position += new Vector2(0, -0.5); break;
					case AggregateMovement.Right | AggregateMovement.Down: particle.Value.Animation = AnimType.Rise; particle.Value.Mirror = true; particle.Value.Position += new Vector2(0, -0.5); break;
				}
				Core.Shake.Start(1.5f, Core.CamShakeFrequency, TimeSpan.FromSeconds(0.5));
				SetSpeed(player);
				OrientAttack(player);
				Audio.PlaySound(AssetType.SfxRisingStrike, 2, Player.GetRandomPitch(0.8), false);
			}
			/// <summary>
			/// Clamps both axes to twice the plain maximum. On diagonals, the clamp is scaled by
			/// 0.71, about 1/√2, so the diagonal cap matches a straight one.
			/// </summary>
			public override void Exit(Entity entity) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				player.GravityScalar = 1;
				player.Jumping = player.SpeedY < 0;
				var maxSpeed = Physics.GetMaxAccel(player) * 2;
				if (player.EightWayMovement.LeftRight() && (player.EightWayMovement.Up() || player.EightWayMovement.Down())) {
					maxSpeed *= 0.71;
				}
				player.SpeedX = Calc.Clamp(player.SpeedX, -maxSpeed, maxSpeed);
				player.SpeedY = Calc.Clamp(player.SpeedY, -maxSpeed, maxSpeed);
			}
			/// <summary>
			/// Restarts the swing and the velocity whenever a melee ends, so the dash keeps going
			/// until Update's time or landing checks.
			/// </summary>
			public override void OnMeleeAttackEnded(Entity entity, MeleeAttackInst attack) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				Charge(player);
				SetSpeed(player);
				OrientAttack(player);
			}
			public override void OnDamageEntity(Entity source, Entity target, DamageType type) {
				Kiri player = source as Kiri;
				if (player == null) {
					return;
				}
				if (type != DamageType.MeleeAttack) {
					return;
				}
				source.AddImmunity(target, TimeSpan.FromSeconds(OnHitImmunityDuration));
				if (!source.OnGround) {
					player.ResetJumpCounter();
				}
			}
			/// <summary>
			/// Twice the run maximum along the chosen direction. Diagonals use 0.71 per axis; for
			/// example, a maxSpeed of 2 up-right gives (1.42, -1.42). An unmatched direction keeps
			/// the default of straight right.
			/// </summary>
			private void SetSpeed(Kiri player) {
				if (player == null) {
					return;
				}
				var maxSpeed = Physics.GetMaxAccel(player, player.KiSpeedRunScalar) * 2;
				Vector2 newSpeed = Vector2.UnitX * maxSpeed;
				switch (player.EightWayMovement) {
					case AggregateMovement.Right: newSpeed = new Vector2(1, 0) * maxSpeed; break;
					case AggregateMovement.Left: newSpeed = new Vector2(-1, 0) * maxSpeed; break;
					case AggregateMovement.Up: newSpeed = new Vector2(0, -1) * maxSpeed; break;
					case AggregateMovement.Down: newSpeed = new Vector2(0, 1) * maxSpeed; break;
					case AggregateMovement.Left | AggregateMovement.Up: newSpeed = new Vector2(-0.71, -0.71) * maxSpeed; break;
					case AggregateMovement.Right | AggregateMovement.Up: newSpeed = new Vector2(0.71, -0.71) * maxSpeed; break;
					case AggregateMovement.Left | AggregateMovement.Down: newSpeed = new Vector2(-0.71, 0.71) * maxSpeed; break;
					case AggregateMovement.Right | AggregateMovement.Down: newSpeed = new Vector2(0.71, 0.71) * maxSpeed; break;
				}
				player.SpeedX = newSpeed.X;
				player.SpeedY = newSpeed.Y;
				player.Ground(false);
				player.GravityScalar = 0;
				player.SpeedZ = 0;
				player.ForceMaxKiSpeed(false);
			}
			/// <summary>
			/// Runs for 0.5 s of accumulated time, or until landing during a downward dash. It then
			/// goes to PostEightWay when a slow-fall animation exists, and to None otherwise.
			/// </summary>
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Kiri player = entity as Kiri;
				if (player == null || player.EightWayMovement == AggregateMovement.None) {
					return Parent.None;
				}

				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null) {
					return Parent.None;
				}

				if (!player.MeleeAttack.Active) {
					return Parent.None;
				}

				player.EightWayTime += elapsed;
				if (player.EightWayTime >= TimeSpan.FromSeconds(ChargeSeconds)) {
					if (!player.HasSlowFallAnim) {
						return Parent.None;
					}
					return Parent.PostEightWay;
				}
				if (player.OnGround && player.EightWayMovement.Down()) {
					if (!player.HasSlowFallAnim) {
						return Parent.None;
					}
					return Parent.PostEightWay;
				}
				// Velocity is set again every frame, so collisions or gravity can't bend the path.
				SetSpeed(player);
				return null;
			}
			public override bool CanJump(Entity entity) {
				return false;
			}
		}

		/// <summary>
		/// Follow-up to EightWay: a held emote with slowed time and slow falling, while KiSpeed
		/// drains.
		/// </summary>
		public class PostEightWayAttack : KiriAttack {
			public const double TimeSlowScalar = 0.5;
			public const double InitialTimeSlow = 0.67;
			public PostEightWayAttack(KiriAttacks parent) : base(parent) { }
			public override void Enter(Entity entity, EntityStateMachine enterFrom) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				// Cancels the dash's melee before starting emote 17. Update's emote check depends
				// on that emote staying active.
				Audio.PlaySound(AssetType.SfxTimeSlow, 1, 1);
				player.CancelMeleeAttack();
				player.Emote(new EmoteAnim(17, 1.75, true));
				player.TimeSlow = InitialTimeSlow;
				player.SlowFall = true;
			}
			/// <summary>
			/// Clamps horizontal speed to the plain maximum and drops KiSpeed to zero. Slow fall
			/// stays on only if the player is still airborne and was not on the ground on the
			/// previous check.
			/// </summary>
			public override void Exit(Entity entity) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return;
				}
				var maxSpeed = Physics.GetMaxAccel(player);
				player.SpeedX = Calc.Clamp(player.SpeedX, -maxSpeed, maxSpeed);
				player.TimeSlow = InitialTimeSlow;
				player.SlowFall = true;
				player.SetKiSpeed(0);
				player.Emote(default(EmoteAnim));
				if (player.OnGround || player.WasOnGround) {
					player.SlowFall = false;
				}
			}
			/// <summary>
			/// Ends as soon as emote 17 is no longer playing. Until then, it holds the time slow
			/// and slow falls while airborne.
			/// </summary>
			public override EntityStateMachine Update(Entity entity, TimeSpan elapsed) {
				Kiri player = entity as Kiri;
				if (player == null) {
					return Parent.None;
				}
				if (player.IsGrabbed) {
					return Parent.None;
				}
				if (player.Vehicle != null) {
					return Parent.None;
				}
				if (!player.IsEmoting || player.EmoteIndex != 17) {
					return Parent.None;
				}
				player.SlowFall = !player.OnGround;
				player.TimeSlow = InitialTimeSlow;
				// KiSpeed drains by 2 per second of real elapsed time; for example, 0.5 s removes
				// 1.0.
				player.SetKiSpeed(player.KiSpeed - Time.RealElapsed.TotalSeconds * 2);
				return null;
			}
			/// <summary>
			/// A jump can break out of the slowed pose.
			/// </summary>
			public override bool CanJump(Entity entity) {
				return true;
			}
		}
		
	}
}
