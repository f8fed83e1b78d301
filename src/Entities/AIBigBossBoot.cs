/*
 * Makes a big boss boot hop using a stomping, screen-shaking hop routine with a low-pitched jump
 * sound. After each physics step it detects the transition to the ground, plays the slam sound
 * and, for a BigBossBootie, shines its key.
 */
using System;
using System.Collections.Generic;
using Coroutines;
using RalsaFen.Entities;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class AIBigBossBoot : BaseAI
	{
		public AIBigBossBoot(Entity parent) : base(parent) {
			hopAI = new AIHop(Parent, true, true, 3, 180) {
				Stomp = true,
				Shake = 2.5f,
				ShakeSeconds = 1,
				JumpSound = AssetType.SfxJump,
				JumpPitch = 0.67
			};
			// Starting as grounded keeps a boot that spawns on the ground from slamming on its
			// first physics tick.
			wasOnGround = true;
		}

		protected override IEnumerable<int> Routine() {
			while(true) {
				hopAI.Tick();
				yield return 1;
			}
		}

		public static void PlayDropSound() {
			Audio.PlaySound(AssetType.SfxSlam, 2, 0.85);
		}

		public override void PostPhysicsTick(TimeSpan elapsed) {
			// This runs after physics so that OnGround reflects this step's landing; wasOnGround
			// keeps the slam to one per landing.
			if (Parent.OnGround && !wasOnGround) {
				PlayDropSound();
				if (Parent is BigBossBootie bootie) {
					bootie.ShineKey();
				}
			}
			wasOnGround = Parent.OnGround;
		}

		public void JumpNow() {
			hopAI.SetCurIdleFrames(hopAI.IdleFrames - 20);
		}

		public bool Active {
			get => hopAI.Active;
			set => hopAI.Active = value;
		}

		private bool wasOnGround;
		private AIHop hopAI;
	}
}
