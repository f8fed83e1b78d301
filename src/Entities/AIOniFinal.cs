/*
 * Runs the final Oni fight as one coroutine that loops through stages. The cycle is: soldiers
 * march in, a pause, a roar that drops boulders, a giant rock drop, a ground swing, then back to
 * soldiers. Pause stages keep their timer and the next stage in a PauseInfo. SoulSphereHit can set
 * the stage to Interrupt from outside at any time, so each wait loop checks for that, saves where
 * it should resume in interruptStage, and jumps back to the dispatcher. The Interrupt stage plays
 * the Oni's recoil attack and then resumes there. OnParentUpdate runs each frame beside the
 * coroutine. It checks for defeat, steers the soldiers and side characters, sets heal palettes and
 * keeps the boulder dust in place.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Particles;
using RalsaFen.Scenes;
using RalsaFen.Sprites;

using static RalsaFen.Scenes.Character;

namespace RalsaFen.Entities
{
	public class AIOniFinal : BaseAI, IOniAI
	{
		public const string BigBoulderLayer = "Large boulder the size of a small boulder";

		/// <summary>
		/// The animation frame of the roar at which the screen shake and boulders fire.
		/// </summary>
		private const double roarShakeFrame = 17;
		private const float roarShake = 1.5f;
		private static readonly TimeSpan roarShakeDur = TimeSpan.FromSeconds(0.8);

		private Stage stage = Stage.Soldiers;
		private List<Spearman> soldiers = new List<Spearman>();
		/// <summary>
		/// Seeded from the game's pseudo-random seed, so the boulder layout and pause lengths
		/// follow that seed.
		/// </summary>
		private Random random = new RNG(Core.GetPseudoRandomGameSeed());
		/// <summary>
		/// Filled once on the first SpawnBoulders call, using the Oni's X at that moment; later
		/// calls only shuffle it.
		/// </summary>
		private List<int> boulderLocations;
		private ParticleRef boulderDust;

		/// <summary>
		/// Spawn data shared by every soldier so each spawns as a cadet spearman.
		/// </summary>
		private static readonly JVal cadetData = JVal.NewObject();
		static AIOniFinal()
		{
			cadetData["spearmanType"] = new JVal("cadet");
		}

		public AIOniFinal(Entity parent) : base(parent) {}

		public void SoulSphereHit()
		{
			// The coroutine notices this change at its next wait check and switches to the recoil
			// sequence.
			stage = Stage.Interrupt;
		}

		/// <summary>
		/// Uses candidate columns every 3 tiles, from 2 tiles right of the Oni up to 2 tiles short
		/// of the map width. For example, with X 10.3 and width 30 the columns are 12, 15, 18, 21,
		/// 24 and 27. After shuffling, a random 0–2 shift is added to every column, and up to
		/// amount boulders are dropped at tile centres just above the top of the map.
		/// </summary>
		void SpawnBoulders()
		{
			int startX = Calc.Floor(Parent.X + 2);
			int columnSpan = Parent.Map.Width-2 - startX;

			if(boulderLocations == null) {
				boulderLocations = new List<int>();
				for(int i = 0; i < columnSpan; i += 3) {
					boulderLocations.Add(startX + i);
				}
			}

			boulderLocations.Shuffle(random);

			int offset = random.Next(3);
			int y = stage == Stage.GiantRockDrop ? -1 : -1;
			int amount = 4;
			int xMin = 0;
			if(Core.GetActivePlayer() == PlayerType.Kiri) {
				if(stage == Stage.Boulders) {
					amount = 5;
				}
				else {
					amount = 4;
					// For Kiri outside the Boulders stage, columns below 11 are skipped, and the
					// loop keeps going through later shuffled columns until four boulders have
					// spawned or the list runs out.
					xMin = 11;
				}
			}

			for(int i = 0; amount > 0 && i < boulderLocations.Count; ++i) {
				int boulderX = offset + boulderLocations[i];
				if(boulderX < xMin)
					continue;
				Boulder boulder = EntityPool.Get<Boulder>(JVal.Null, new Vector2(boulderX + 0.5, y));
				boulder.Pal = Palette.GetPalette("spirit-rock");
				Core.SpawnEntity(boulder);
				--amount;
			}
		}

		void SpawnSoldiers()
		{
			// Earlier soldiers that aren't already dying are removed outright, so at most one wave
			// is on screen.
			foreach(var oldSoldier in soldiers) {
				if(oldSoldier.Dying)
					continue;
				oldSoldier.Dead = true;
			}
			soldiers.Clear();
			for(int i = 0; i < 3; i++) {
				// Waves spawn at x = -3, -6 and -9, left of the map, at the Oni's height.
				var soldier = EntityPool.Get<Spearman>(cadetData,
					new Vector2(-3 - i*3, Parent.Y));

				// With zero gravity they can't fall while off-map; OnParentUpdate turns gravity
				// back on once they cross x = 0.
				soldier.GravityScalar = 0;
				soldier.Mirror = false;
				soldier.IsTemporary = false;
				soldier.SpeedScalar *= 1.3;
				soldiers.Add(soldier);
			}
			foreach(var newSoldier in soldiers) {
				Core.SpawnEntity(newSoldier);
			}
		}

		public void OnParentUpdate()
		{
			var yuzu = GetEntity("Yuzu", false) as Yuzu;
			var kiri = GetEntity("Kiri", false) as Kiri;
			var akko = GetEntity("Akko", false) as Akko;

			if(!isDefeated) {
				if(Core.GetActivePlayer() == PlayerType.Kiri) {
					KaminoSoul kami = null;
					// The loop breaks on the first live soul. If none is found, kami may hold the
					// last soul seen, which is dead, so the next check clears it.
					foreach(var ent in Parent.Map.Entities) {
						kami = ent as KaminoSoul;
						if(kami != null && !kami.Dead)
							break;
					}
					if(kami != null && kami.Dead)
						kami = null;
					// When no soul sphere is alive, the fight ends: the Oni's melee is cancelled,
					// Kiri is made unkillable and the power-down scene starts. This only happens
					// while Kiri is standing and no interrupt is playing.
					if(kami == null && kiri.OnGround && !kiri.Dying && !kiri.Dead && stage != Stage.Interrupt) {
						var game = Core.CurrentMode as Game;
						if(game != null) {
							isDefeated = true;
							stage = Stage.Interrupt;
							kiri.CanBeKilled = false;
							var melee = Parent as IMeleeAttacker;
							if(melee != null) {
								MeleeBase.CancelMeleeAttack(melee);
							}
							game.StartScene(Scene.FromName("OniPowerDownSequence"));
						}
					}
				}
				for(int i = 0; i < soldiers.Count; ++i) {
					var soldier = soldiers[i];
					// The first soldier in the wave always gets the captain palette and the rest
					// get the default one, each frame.
					soldier.Pal = i == 0 ? Palette.GetPalette("spearman-captain") : Palette.DefaultPalette;
					var ai = soldier.AI as AISpearman;
					if(ai != null) {
						ai.WalkOffLedges();
					}
					if(soldier.X > 0) {
						soldier.GravityScalar = 1;
						soldier.IsTemporary = true;
					}
					// When Kiri isn't the player, Kiri swings by force at any live soldier within
					// 1.25 tiles.
					if(Core.GetActivePlayer() != PlayerType.Kiri && kiri != null && Math.Abs(kiri.X - soldier.X) < 1.25 && !soldier.Dying && !soldier.Dead) {
						kiri.ForceAttack(KiriAttacks.Instance.Basic);
					}
					// When Kiri is the player, Akko attacks each soldier only once, when it comes
					// within 6 tiles; akkoTargets is cleared when a new wave spawns.
					if(Core.GetActivePlayer() == PlayerType.Kiri && akko != null && Math.Abs(akko.X - soldier.X) < 6 && !akkoTargets.Contains(soldier)) {
						akkoTargets.Add(soldier);
						var lock_ = akko.Attack(false);
						if(lock_ != null) {
							lock_.DrawOrder = SpriteDrawOrder.Foreground;
						}
					}
				}
				// Also makes Kiri swing once the rear soldier is within 10 tiles.
				if(soldiers.Count > 0 && Core.GetActivePlayer() != PlayerType.Kiri) {
					var soldier = soldiers[soldiers.Count-1];
					if(kiri != null && Math.Abs(kiri.X - soldier.X) < 10 && !soldier.Dying && !soldier.Dead) {
						kiri.ForceAttack(KiriAttacks.Instance.Basic);
					}
				}
			}
			if(akko != null) {
				if(!akko.IsEmoting || akko.EmoteIndex != 7) {
					foreach(var ent in Parent.Map.Entities) {
						var boulder = ent as Boulder;
						if(boulder != null && !boulder.Dead) {
							// Akko plays emote 7 when a live boulder is within 3 tiles of her and
							// its Y is more than 2 less than hers.
							if((boulder.Position - akko.Position).Length() < 3 && boulder.Y < akko.Y - 2) {
								akko.Emote(new EmoteAnim(7, 1.35));
							}
						}
					}
				}
				// Whenever Akko is idle she goes back to emote 4, which drives the heal palettes
				// below.
				if(!akko.IsEmoting) {
					akko.Emote(new EmoteAnim(4, 0.67));
				}
			}
			
			if(kiri != null && akko != null && Core.GetActivePlayer() != PlayerType.Kiri) {
				if(!akko.IsEmoting || akko.EmoteIndex != 4) {
					kiri.Pal = Palette.DefaultPalette;
				}
				else {
					var palKeys = KiriHealPalettes;
					// While Akko plays emote 4, the healed character's palette cycles with her
					// animation frame, wrapped by the palette count. For example, with 3 palettes
					// frame 5 picks index 2.
					kiri.Pal = Palette.GetPalette(palKeys[(int)Calc.Mod(akko.AnimFrame, palKeys.Length)]);
				}
			}
			if(yuzu != null && akko != null && Core.GetActivePlayer() != PlayerType.Yuzu) {
				if(!akko.IsEmoting || akko.EmoteIndex != 4) {
					yuzu.Pal = Palette.DefaultPalette;
				}
				else {
					var palKeys = YuzuHealPalettes;
					yuzu.Pal = Palette.GetPalette(palKeys[(int)Calc.Mod(akko.AnimFrame, palKeys.Length)]);
				}
			}
			DoBoulderDust();
		}

		/// <summary>
		/// Looks up the layer's offset each frame. A dust particle is spawned only when none is
		/// alive and the layer moved right since last frame; a live one is kept 4 units below the
		/// layer offset.
		/// </summary>
		void DoBoulderDust()
		{
			var boulderLayer = Parent.Map.GetLayer(BigBoulderLayer, true);
			if(boulderLayer == null)
				return;
			var offset = new Vector2(0, 4);
			if(boulderDust.Value == null || boulderDust.Value.Dead) {
				if(boulderLayer.Offset.X > boulderLayer.LastOffset.X) {
					boulderDust = Core.SpawnParticle(AssetType.ParticleBigPangoDust, boulderLayer.Offset+offset);
				}
			}
			if(boulderDust.Value != null && !boulderDust.Value.Dead) {
				boulderDust.Value.Position = boulderLayer.Offset + offset;
			}
		}

		/// <summary>
		/// This overload fills in the pause but leaves the real stage as it is. Interrupt handlers
		/// use it so that, after the recoil, setting stage to Stage.Pause runs this prepared pause.
		/// </summary>
		void DoPause(TimeSpan duration, Stage nextStage, ref PauseInfo pause)
		{
			Stage temp = Stage.Soldiers;
			DoPause(duration, nextStage, ref temp, ref pause);
		}
		/// <summary>
		/// The PauseInfo is passed by ref so the coroutine's own local copy is updated.
		/// </summary>
		void DoPause(TimeSpan duration, Stage nextStage, ref Stage stage, ref PauseInfo pause)
		{
			pause.Time = TimeSpan.Zero;
			pause.Duration = duration;
			pause.Stage = nextStage;
			stage = Stage.Pause;
		}

		protected override IEnumerable<int> Routine()
		{
			stage = Stage.Soldiers;
			var melee = (IMeleeAttacker)Parent;
			var pause = new PauseInfo {
				Duration = TimeSpan.FromSeconds(1.5)
			};
			var interruptStage = Stage.Soldiers;
		// Every goto _start goes back to the isDefeated check and the stage switch. Once defeated,
		// the loop exits and the coroutine ends.
		_start:
			while(!isDefeated) {
				switch(stage) {
					case Stage.Pause: {
						// The elapsed time is added before yielding, so the frame that passes the
						// duration still counts.
						while(pause.Time < pause.Duration) {
							pause.Time += Time.GameElapsed;
							yield return 1;
							if(stage != Stage.Pause) {
								// An interrupt during a pause keeps the stage that was about to
								// run, so the fight goes on from there afterwards.
								interruptStage = pause.Stage;
								goto _start;
							}
						}
						stage = pause.Stage;
						continue;
					}
					case Stage.Interrupt: {
						var activePlayer = Core.GetActivePlayer();
						if(activePlayer == PlayerType.Yuzu) {
							// Only for Yuzu, there is a 0.25-second delay before the recoil
							// starts.
							var interruptPause = TimeSpan.Zero;
							while(interruptPause < TimeSpan.FromSeconds(0.25)) {
								interruptPause += Time.GameElapsed;
								yield return 1;
								if(isDefeated)
									goto _start;
							}
						}
						double emoteSpeed = activePlayer == PlayerType.Yuzu ? 0.33 : 0.5;
						Parent.Emote(new EmoteAnim(8, emoteSpeed));
						while(Parent.IsEmoting && !Parent.IsEmotePermaFrozen) {
							yield return 1;
							if(isDefeated)
								goto _start;
						}
						Parent.PlaySoundIfVisible(AssetType.SfxThrow, 2, Player.GetRandomPitch(0.6, 0.3));
						// The recoil is a melee strike over a 96×176 box, played after the first
						// emote ends or stays frozen.
						MeleeBase.Melee(melee, new Rectangle(0, 0, 96, 176),
										0, MeleeAttackFlags.None, 9, 1);
						while(Parent.IsEmoting) {
							yield return 1;
							if(isDefeated)
								goto _start;
						}
						Parent.Emote(new EmoteAnim((int)OniAnim.WindingUpRoar, 0.25));
						while(Parent.IsEmoting) {
							yield return 1;
							if(isDefeated)
								goto _start;
						}
						// interruptStage holds the stage to resume. If it is still Interrupt, the
						// fight restarts from Soldiers.
						stage = (interruptStage == Stage.Interrupt ? Stage.Soldiers : interruptStage);
						continue;
					}
					case Stage.Soldiers: {
						akkoTargets.Clear();
						SpawnSoldiers();
						// Waits a random 1.25–1.75 seconds before the boulder roar.
						var dur = 1.25 + random.NextDouble() * 0.5;
						DoPause(TimeSpan.FromSeconds(dur), Stage.Boulders, ref stage, ref pause);
						continue;
					}
					case Stage.Boulders: {
						Parent.ResetAnimation();
						Parent.Emote(new EmoteAnim(1, 1.33));
						while(Parent.IsEmoting && Parent.AnimFrame < roarShakeFrame) {
							yield return 1;
							if(stage != Stage.Boulders) {
								// Even when interrupted before the roar frame, the shake and
								// boulders still happen, and the fight resumes at the giant rock
								// drop.
								Core.Shake.Start(roarShake, Core.CamShakeFrequency, roarShakeDur);
								SpawnBoulders();
								interruptStage = Stage.GiantRockDrop;
								goto _start;
							}
						}
						Core.Shake.Start(roarShake, Core.CamShakeFrequency, roarShakeDur);
						SpawnBoulders();
						DoPause(TimeSpan.FromSeconds(2.5), Stage.GiantRockDrop, ref stage, ref pause);
						continue;
					}
					case Stage.GiantRockDrop: {
						Parent.Emote(new EmoteAnim(1, 1.33));
						while(Parent.IsEmoting && Parent.AnimFrame < roarShakeFrame) {
							yield return 1;
							if(stage != Stage.GiantRockDrop) {
								// Setting interruptStage to Pause makes the recoil end in the
								// 1.5-second pause prepared here, which leads to Soldiers.
								interruptStage = Stage.Pause;
								DoPause(TimeSpan.FromSeconds(1.5), Stage.Soldiers, ref pause);
								goto _start;
							}
						}
						Core.Shake.Start(roarShake, Core.CamShakeFrequency, roarShakeDur);
						if(Core.GetActivePlayer() == PlayerType.Kiri)
							SpawnBoulders();
						var boulderLayer = Parent.Map.GetLayer(BigBoulderLayer, true);
						if(boulderLayer != null && boulderLayer.Runtime != null) {
							boulderLayer.Runtime.Reset();
							// Resets the layer's script runtime and calls its drop routine; the
							// rock's progress is then read from the layer's Offset.Y.
							boulderLayer.Runtime.Call(boulderLayer.Script, "drop");
						}
						if(boulderLayer != null) {
							// Waits until the rock has fallen to offset 11. An interrupt during
							// the fall is followed by a 0.5-second pause and then the swing.
							while(boulderLayer.Offset.Y < 11) {
								yield return 1;
								if(stage != Stage.GiantRockDrop) {
									interruptStage = Stage.Pause;
									DoPause(TimeSpan.FromSeconds(0.5), Stage.GiantRockSwing, ref pause);
									goto _start;
								}
							}
						}
						{
							// Reuses pause.Time as a 1.3-second timer before the swing; an
							// interrupt here moves on straight to the swing.
							pause.Time = TimeSpan.Zero;
							var interruptPause = TimeSpan.FromSeconds(1.3);
							while(pause.Time < interruptPause) {
								pause.Time += Time.GameElapsed;
								yield return 1;
								if(stage != Stage.GiantRockDrop) {
									interruptStage = Stage.GiantRockSwing;
									goto _start;
								}
							}
						}
						stage = Stage.GiantRockSwing;
						continue;
					}
					case Stage.GiantRockSwing: {
						var boulderLayer = Parent.Map.GetLayer(BigBoulderLayer, true);
						if(boulderLayer != null) {
							// Makes sure the rock has finished dropping even when this stage is
							// reached from an interrupt.
							while(boulderLayer.Offset.Y < 11) {
								yield return 1;
								if(stage != Stage.GiantRockSwing) {
									interruptStage = Stage.GiantRockSwing;
									goto _start;
								}
							}
						}
						Parent.Emote(new EmoteAnim((int)OniAnim.Ground, 1));
						while(Parent.IsEmoting) {
							yield return 1;
							if(stage != Stage.GiantRockSwing) {
								interruptStage = Stage.GiantRockSwing;
								goto _start;
							}
						}
						Parent.PlaySoundIfVisible(AssetType.SfxThrow, 2, Player.GetRandomPitch(0.6, 0.3));
						// The swing hits a 96×155 box, and then the layer script slides the rock
						// away.
						MeleeBase.Melee(melee, new Rectangle(0, 0, 96, 155),
										0, MeleeAttackFlags.None, 6, 1);
						if(boulderLayer != null && boulderLayer.Runtime != null) {
							boulderLayer.Runtime.Reset();
							boulderLayer.Runtime.Call(boulderLayer.Script, "slide");
							Audio.PlaySound(AssetType.SfxStoneScrape, 2, 1);
						}
						while(Parent.IsEmoting) {
							yield return 1;
							if(stage != Stage.GiantRockSwing) {
								interruptStage = Stage.Pause;
								DoPause(TimeSpan.FromSeconds(1.5), Stage.Soldiers, ref pause);
								goto _start;
							}
						}
						// The last emote of the cycle; waiting also ends if the emote stays
						// frozen, so a held frame can't stall the fight.
						Parent.Emote(new EmoteAnim((int)OniAnim.MinionMontage, TimeSpan.FromSeconds(0.5), 1));
						while(Parent.IsEmoting && !Parent.IsEmotePermaFrozen) {
							yield return 1;
							if(stage != Stage.GiantRockSwing) {
								interruptStage = Stage.Pause;
								DoPause(TimeSpan.FromSeconds(1.5), Stage.Soldiers, ref pause);
								goto _start;
							}
						}
						DoPause(TimeSpan.FromSeconds(1.5), Stage.Soldiers, ref stage, ref pause);
						continue;
					}
				}
				yield return 1;
			}
		}

		struct PauseInfo
		{
			/// <summary>
			/// Time is counted up to Duration, and then the coroutine moves to Stage.
			/// </summary>
			public TimeSpan Time;
			public TimeSpan Duration;
			public Stage Stage;
		}

		enum Stage
		{
			Soldiers,
			Boulders,
			GiantRockDrop,
			GiantRockSwing,
			Pause,
			Interrupt,
		}

		/// <summary>
		/// Names of the four fade-in palettes.
		/// </summary>
		public static string[] FadeInPalettes = new[] {
			"oni-fade0",
			"oni-fade1",
			"oni-fade2",
			"oni-fade3"
		};

		static string[] _kiriHealPalettes;
		public static string[] KiriHealPalettes {
			get {
				if(_kiriHealPalettes == null) {
					// Palette names are looked up once by prefix and cached for later frames.
					_kiriHealPalettes = Palette.GetPaletteNamesStartingWith("kiri-healed");
				}
				return _kiriHealPalettes;
			}
		}
		static string[] _yuzuHealPalettes;
		public static string[] YuzuHealPalettes {
			get {
				if(_yuzuHealPalettes == null) {
					_yuzuHealPalettes = Palette.GetPaletteNamesStartingWith("yuzu-healed");
				}
				return _yuzuHealPalettes;
			}
		}

		private HashSet<Entity> akkoTargets = new HashSet<Entity>();
		/// <summary>
		/// Set when the last soul sphere is gone; it stops both the coroutine and the soldier
		/// logic.
		/// </summary>
		private bool isDefeated;

		/// <summary>
		/// The Oni can't be hurt directly; all three damage types return Invincible.
		/// </summary>
		public SuperDamageResult OnTakeSuperDamage(Entity source) { return SuperDamageResult.Invincible; }
		public ProjectileDamageResult OnTakeProjectileDamage(Entity source) { return ProjectileDamageResult.Invincible; }
		public MeleeDamageResult OnTakeMeleeDamage(Entity source) { return MeleeDamageResult.Invincible; }
	}
}
