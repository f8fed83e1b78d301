/*
 * Extension methods giving any IMeleeAttacker shared melee handling. Melee records an attack with
 * the facing, a hurtbox for that facing, hitstop, flags, start time and animation slot, then
 * cancels emotes and resets animation. GetMeleeFrame supplies frames while the attack is active
 * and ends the attack when the animation loops. MeleeMirrorOverride lends the attack's facing
 * until it is disposed. ApplyDefaultMeleeAttack resolves one hit per attack on a target.
 */
using System;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public static class MeleeBase
	{
		public static void CancelMeleeAttack(this IMeleeAttacker self) {
			self.MeleeAttack = default;
		}
		
		public static void Melee(this IMeleeAttacker self,
			Rectangle hurtboxPixels,
			int hitstopFrames,
			MeleeAttackFlags flags,
			int animSlot = 0,
			double animSpeed = 1) {
			self.MeleeAttack = new MeleeAttackInst(
			                                       self.Mirror,
			                                       MeleeAttackInst.GetHurtbox(hurtboxPixels, self.Mirror),
			                                       hitstopFrames,
			                                       flags,
			                                       Time.Game,
			                                       animSlot,
			                                       animSpeed
			                                      );
			self.Emote(default); //Cancel emotes when using melee attacks.
			self.AnimState.Reset();
			self.TryWallStick();
		}

		public static ISpriteFrame GetMeleeFrame(this IMeleeAttacker self) => GetMeleeFrame(self, false);
		public static ISpriteFrame GetMeleeFrame(this IMeleeAttacker self, bool recursed) {
			// A negative AnimSlot yields no melee frame; slot 0 uses the shoot frame and higher
			// slots the emote of that number.
			if (self.Sprite == null || self.MeleeAttack.AnimSlot < 0) return null;
			if (self.MeleeAttack.Active && !self.WallSticking) {
				var result = self.MeleeAttack.AnimSlot < 1 ? self.Sprite.GetShoot(self.AnimState, self.Carrying) : self.Sprite.GetEmote(self.AnimState, self.Carrying, self.MeleeAttack.AnimSlot);
				// On a loop the frame is recomputed with the loop flag cleared and recursed set,
				// so the nested call returns a frame without ending the attack again. The attack
				// is copied before cancelling so that MeleeAttackEnded still receives it.
				if (self.AnimState.HasAnimLooped && !recursed) {
					var frame = self.AnimState.Frame;
					ISpriteFrame ret;
					using (self.AnimState.ChangeAllowEvents(false)) //so that it doesn't recurse too deep.
					{
						self.AnimState.Frame = -0.000001; //so initial frame is still displayed on last tick.
						self.AnimState.HasAnimLooped =
							false; //so it doesn't loop back and forth when it loops back to the start
						ret = self.GetMeleeFrame(true);
					}

					self.AnimState.Frame = frame;
					self.AnimState.HasAnimLooped = true;
					var meleeAttack = self.MeleeAttack;
					self.CancelMeleeAttack();
					self.MeleeAttackEnded(meleeAttack);
					return ret;
				}

				return result;
			}
			return null;
		}

		public static bool ShouldResetAnim(this IMeleeAttacker self) {
			return !self.MeleeAttack.Active;
		}

		public static MirrorOverride MeleeMirrorOverride(this IMeleeAttacker self) {
			// With no active attack the default struct is returned, and its null self makes
			// Dispose do nothing.
			if (!self.MeleeAttack.Active) return default;
			var cachedValue = self.Mirror;
			self.Mirror = self.MeleeAttack.Mirror;
			return new MirrorOverride(self, cachedValue);
		}
		
		public readonly struct MirrorOverride : IDisposable
		{
			private readonly IMeleeAttacker self;
			private readonly bool cachedValue;
			public MirrorOverride(IMeleeAttacker self, bool cachedValue) {
				this.self = self;
				this.cachedValue = cachedValue;
			}
			public void Dispose() {
				if (self != null) self.Mirror = cachedValue;
			}
		}

		public static void ApplyDefaultMeleeAttack(this IMeleeAttacker self, Entity target) //place in AI when attacker does damage. For enemies when it uses melee, for players when it's used on an enemy or player (or interactable that counts)
		{
			if (target == null) return;
			// Storing the attack's StartTime on the target lets each attack hit a given target at
			// most once.
			if (self != null && target.LastMeleeAffectedTime == self.MeleeAttack.StartTime) return;
			target.LastMeleeAffectedTime = self.MeleeAttack.StartTime;
			var targetingPlayer = target as Player;
			var playerAttacker = self as Player;
			playerAttacker?.DamageTarget(target, DamageType.MeleeAttack);
			// Player targets are hurt through Touch, with the attacker as damage source when it is
			// one, or the generic melee damage.
			if (targetingPlayer is { IsPlayer: true }) {
				var damageSource = self as IDamageSource ?? MeleeAttackInst.GenericMeleeDamage;
				targetingPlayer.Touch(damageSource, false, false);
			}
			else {
				var result = MeleeDamageResult.ApplyDefault;
				// A target already dying or dead keeps the ApplyDefault result, so a player
				// attacker still gets hitstop below.
				if (!target.Dying && !target.Dead) {
					result = target.OnTakeMeleeDamage(self as Entity);
					if (result == MeleeDamageResult.ApplyDefault) {
						target.Die();
					}
					else if (result == MeleeDamageResult.PlaySfx) {
						Audio.PlaySound(AssetType.SfxStomp);
					}
					else if (result == MeleeDamageResult.Invincible) {
						Audio.PlaySound(AssetType.SfxPing);
					}
				}
				if (playerAttacker is { IsPlayer: true } && result != MeleeDamageResult.Invincible && result != MeleeDamageResult.Missed) {
					Hitstop.Stop(playerAttacker.MeleeAttack.HitstopFrames);
				}
			}
		}
	}
}
