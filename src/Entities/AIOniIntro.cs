/*
 * Scripts an intro enemy with five hit points that loops through a roar, a swing with two melee
 * strikes spread over a chain of emotes, and a half-second pause. The damage callbacks and the
 * Routine coroutine share stage: a hit that lands while the enemy is not immune lowers hp and sets
 * HitStun. Every wait loop checks stage after each yield, so the current sequence is abandoned on
 * the next frame. HitStun replays the stun emote and then goes back to Swing.
 */
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities
{
	public class AIOniIntro : BaseAI, IOniAI
	{
		private enum Stage
		{
			None,
			HitStun,
			Roar,
			Swing,
		}

		private Stage stage;
		/// <summary>
		/// Set by a hit and cleared only when the next swing's first strike starts, so hits before
		/// then cause hit stop only.
		/// </summary>
		private bool isImmune;
		private int hitStunLoops;
		private int hp = 5;

		public AIOniIntro(Entity parent)
			: base(parent)
		{

		}

		/// <summary>
		/// HitStopOnly becomes Invincible; any other result is cast by its underlying value.
		/// </summary>
		public SuperDamageResult OnTakeSuperDamage(Entity source)
		{
			var melee = OnTakeMeleeDamage(source);
			if (melee == MeleeDamageResult.HitStopOnly)
				return SuperDamageResult.Invincible;
			return (SuperDamageResult)melee;
		}

		/// <summary>
		/// Uses the same mapping as super damage, except that HitStopOnly becomes Missed.
		/// </summary>
		public ProjectileDamageResult OnTakeProjectileDamage(Entity source)
		{
			var melee = OnTakeMeleeDamage(source);
			if (melee == MeleeDamageResult.HitStopOnly)
				return ProjectileDamageResult.Missed;
			return (ProjectileDamageResult)melee;
		}

		public MeleeDamageResult OnTakeMeleeDamage(Entity source)
		{
			if (isImmune)
				return MeleeDamageResult.HitStopOnly;

			hp--;
			// The fifth hit kills; each earlier one restarts hit stun and cancels any melee in
			// progress.
			if (hp == 0)
			{
				Parent.Die();
				Parent.DeathAudioPlayed = true;
			}
			else
			{
				stage = Stage.HitStun;
				isImmune = true;
				hitStunLoops = 0;
				if (Parent is IMeleeAttacker melee)
					MeleeBase.CancelMeleeAttack(melee);
				Parent.Emote(new EmoteAnim(2, 1.0, false, false));
			}

			return MeleeDamageResult.PlaySfx;
		}

		public void OnParentUpdate()
		{
		}

		protected override IEnumerable<int> Routine()
		{
			stage = Stage.Roar;
			var melee = (IMeleeAttacker)Parent;

			var pauseTime = TimeSpan.Zero;
			for (; ; )
			{
				switch (stage)
				{
					case Stage.Roar:
						Parent.Emote(new EmoteAnim(1, 1.33, false, false));
						while (Parent.IsEmoting)
						{
							yield return 1;
							if (stage != Stage.Roar)
								break;
						}
						if (stage != Stage.Roar)
							continue;
						stage = Stage.Swing;
						continue;

					case Stage.Swing:
						Parent.Emote(new EmoteAnim(5, 1.0, false, false));
						while (Parent.IsEmoting)
						{
							yield return 1;
							if (stage != Stage.Swing)
								break;
						}
						if (stage != Stage.Swing)
							continue;

						Parent.PlaySoundIfVisible(AssetType.SfxThrow, 2.0, Player.GetRandomPitch(0.6, 0.3));
						MeleeBase.Melee(melee, new Franca.Rectangle(0, 0, 96, 155), 0, MeleeAttackFlags.None, 6, 1.0);
						isImmune = false;
						while (Parent.IsEmoting)
						{
							yield return 1;
							if (stage != Stage.Swing)
								break;
						}
						if (stage != Stage.Swing)
							continue;

						Parent.Emote(new EmoteAnim(7, 1.0, false, false));
						while (Parent.IsEmoting)
						{
							yield return 1;
							if (stage != Stage.Swing)
								break;
						}
						if (stage != Stage.Swing)
							continue;

						// Down facing frame.
						Parent.Emote(new EmoteAnim(8, 1.0, false, false));
						while (Parent.IsEmoting)
						{
							yield return 1;
							if (stage != Stage.Swing)
								break;
						}
						if (stage != Stage.Swing)
							continue;

						Parent.PlaySoundIfVisible(AssetType.SfxThrow, 2.0, Player.GetRandomPitch(0.6, 0.3));
						MeleeBase.Melee(melee, new Franca.Rectangle(0, 0, 96, 155), 0, MeleeAttackFlags.None, 9, 1.0);
						while (Parent.IsEmoting)
						{
							yield return 1;
							if (stage != Stage.Swing)
								break;
						}
						if (stage != Stage.Swing)
							continue;

						Parent.Emote(new EmoteAnim(10, 0.25, false, false));
						while (Parent.IsEmoting)
						{
							yield return 1;
							if (stage != Stage.Swing)
								break;
						}
						if (stage != Stage.Swing)
							continue;
						stage = Stage.None;
						continue;

					case Stage.None:
						// Pause time builds in game time up to 0.5 s and is reset only when the
						// pause completes.
						while (pauseTime < TimeSpan.FromSeconds(0.5))
						{
							pauseTime += Time.GameElapsed;
							yield return 1;
							if (stage != Stage.None)
								break;
						}
						if (stage != Stage.None)
							continue;
						pauseTime = TimeSpan.Zero;
						stage = Stage.Roar;
						continue;

					case Stage.HitStun:
						// The emote started by the hit plays first, then the stun emote is
						// replayed three times, so one hit shows four stun plays before Swing.
						while (hitStunLoops < 3)
						{
							while (Parent.IsEmoting)
							{
								yield return 1;
								if (stage != Stage.HitStun)
									break;
							}
							if (stage != Stage.HitStun)
								break;
							Parent.Emote(new EmoteAnim(2, 1.0, false, false));
							hitStunLoops++;
						}
						if (stage != Stage.HitStun)
							continue;
						stage = Stage.Swing;
						continue;
				}

				yield return 1;
			}
		}
	}
}
