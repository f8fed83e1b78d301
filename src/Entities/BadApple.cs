/*
 * A pooled apple entity with no AI, physics or collision, which cannot be killed. Activate picks a
 * random starting animation frame. Explode plays one of four death emotes from a shared shuffled
 * list and a slice sound; Animate then marks the apple Dead once the emote ends or stays frozen.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities {
	[PooledEntityType(8)]
	public class BadApple : Entity {
		private static List<int> deathEmotes = new List<int> { 1, 2, 3, 4 };
		/// <summary>
		/// Starting at Count makes the first Explode shuffle.
		/// </summary>
		private static int deathIndex = deathEmotes.Count;

		public Vector2 LerpFrom { get; set; }
		public Vector2 LerpTo { get; set; }
		public TimeSpan LerpTime { get; set; }
		public TimeSpan LerpDuration { get; set; }

		private static Random deathRandom;
		private static Random frameRandom;

		private bool exploding;

		public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
			return base.GatherFields(fields.Add(typeof(BadApple).GetFields(PubPrivInst)));
		}

		public BadApple(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

		public BadApple(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.KojiroAppleSprite), data, pos) {
			ApplyPhysics = false;
			CanCollide = false;

			CanBeKilled = false;

			GravityScalar = 0;

			if(Sprite != null) {
				RenderOffset = new Vector2(0, Sprite.SizeY * Core.TileSize / 2);
			}
		}

		public override void Activate() {
			base.Activate();

			frameRandom = frameRandom ?? new RNG();
			animState.Frame = frameRandom.NextDouble() * 8;
		}

		public void Explode() {
			DeathAudioPlayed = true;
			exploding = true;

			// All apples share one bag: each of the four emotes is used once before the list is
			// shuffled again.
			if(deathIndex >= deathEmotes.Count) {
				deathIndex = 0;

				deathRandom = deathRandom ?? new RNG();

				deathEmotes.Shuffle(deathRandom);
			}

			Emote(new Sprites.EmoteAnim(deathEmotes[deathIndex++], TimeSpan.FromSeconds(-1), 2, false, false));

			PlaySoundIfVisible(AssetType.SfxSlice, 1, Player.GetRandomPitch(1.2, 0.6));
		}

		public override void Animate() {
			base.Animate();

			if(exploding) {
				// The apple dies once the death emote is over or frozen for good.
				if(!IsEmoting || IsEmotePermaFrozen) {
					Dead = true;
				}
			}
		}

		/// <summary>
		/// Moving frames are used unless emoting.
		/// </summary>
		protected override ISpriteFrame GetTex() {
			if(Sprite == null || IsEmoting) {
				return base.GetTex();
			} else {
				return Sprite.GetMoving(this.animState, Carrying);
			}
		}

		protected override BaseAI CreateAI() {
			return null;
		}

		protected override Entity _Clone() {
			return new BadApple(ID, data, new Vector2(X, Y));
		}


		public override bool ApplyMovementPhysics { get { return false; } }

		public override bool IsEnemy { get { return false; } }
	}
}
