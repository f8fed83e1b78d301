/*
 * Plays one scripted cutscene on the night village dance map, from either Yuzu's or Kiri's point
 * of view. Setup places the cast, lights the lanterns and starts every festival villager dancing.
 * Script then yields scene actions in order: Yuzu's path adds opening dialogue and two rounds of
 * Yuzu and Akko dancing. Both paths then show Kiri arriving, sending Akko away, dancing with Yuzu
 * and scattering the villagers, and Yuzu's path ends with a boot dropping on the dark square.
 * Setup stores Kiri's starting Z and Yuzu's sprite for Script to use later, and OnFinish picks the
 * next scene from the active player.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Franca;
using Franca.Easing;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Sprites;

namespace RalsaFen.Scenes.MainScript
{
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class DanceClimaxtheAbductionofAkko : Scene
	{
		/// <summary>
		/// Setup replaces this map's tileset with its night version and turns on the lit-lantern
		/// layer.
		/// </summary>
		public override string MapFile
		{
			get
			{
				return "village-dance";
			}
		}

		/// <summary>
		/// Setup, Script and OnFinish each branch on which of these two players is active.
		/// </summary>
		public override IEnumerable<PlayerType> PossiblePlayers
		{
			get
			{
				yield return PlayerType.Yuzu;
				yield return PlayerType.Kiri;
				yield break;
			}
		}

		/// <summary>
		/// Lazy and rebuilt on every enumeration, so a foreach after the removal loop in Script
		/// finds nothing. It walks the entity list backwards, so the first villager yielded is the
		/// last matching one on the map. Script uses that villager as the timing and frame
		/// reference.
		/// </summary>
		private IEnumerable<Villager> Dancers
		{
			get
			{
				for (int i = Map.Entities.Count - 1; i >= 0; i--)
				{
					Entity entity = Map.Entities[i];
					// Only entities whose activation group is a string equal to this tag, ignoring
					// case, qualify; entities with any other group type are skipped.
					if (entity.ActivationGroup.IsString && StringHelper.CaseInsensitiveComparer.Equals(entity.ActivationGroup.ToValueString(CultureInfo.InvariantCulture), "festival-remove"))
					{
						Villager villager;
						if ((villager = (entity as Villager)) != null)
						{
							yield return villager;
						}
					}
				}
				yield break;
			}
		}

		/// <summary>
		/// Switches an entity to its dance sprite, checking Yuzu, Akko, Kiri and then Villager; the
		/// first match wins. The main characters are drawn 16 units lower, and villagers keep a
		/// zero offset. Pass frame to start on a given animation frame, such as a dancing
		/// villager's current frame, so new dancers stay in step.
		/// </summary>
		private void DanceOn(Entity entity, bool resetAnim, double? frame = null)
		{
			// Entities that match none of the four types keep this default dance sprite.
			AssetType spriteType = AssetType.Villager1DanceSprite;
			Vector2 renderOffset = Vector2.Zero;
			Yuzu yuzu = entity as Yuzu;
			Akko akko = entity as Akko;
			Kiri kiri = entity as Kiri;
			Villager villager = entity as Villager;
			if (yuzu != null)
			{
				spriteType = AssetType.YuzuDanceSprite;
				renderOffset = new Vector2(0.0, 16.0);
			}
			else if (akko != null)
			{
				spriteType = AssetType.AkkoDanceSprite;
				renderOffset = new Vector2(0.0, 16.0);
			}
			else if (kiri != null)
			{
				spriteType = AssetType.KiriDanceSprite;
				renderOffset = new Vector2(0.0, 16.0);
			}
			else if (villager != null)
			{
				// Relies on the villager dance sprite asset types being laid out in the same order
				// as VillagerType; for example, a villager whose type value is 2 gets
				// Villager1DanceSprite + 2.
				spriteType = AssetType.Villager1DanceSprite + (int)villager.VillagerType;
			}
			entity.SetSprite(Assets.Get<ISprite>(spriteType));
			entity.RenderOffset = renderOffset;
			entity.HasDropShadow = false;
			entity.AnimSpeed = 0.25;
			if (resetAnim)
			{
				entity.ResetAnimation();
			}
			if (frame != null)
			{
				entity.SetAnimFrame(frame.Value);
			}
		}

		/// <summary>
		/// Undoes DanceOn: it restores the normal sprite, clears the render offset and resets the
		/// animation speed to 1.0. It does not turn the drop shadow back on, so callers that need
		/// it must set it themselves.
		/// </summary>
		private void DanceOff(Entity entity, Direction? face)
		{
			AssetType spriteType = AssetType.Villager1Sprite;
			Yuzu yuzu = entity as Yuzu;
			Akko akko = entity as Akko;
			Kiri kiri = entity as Kiri;
			Villager villager = entity as Villager;
			if (yuzu != null)
			{
				spriteType = AssetType.YuzuDefaultSprite;
			}
			else if (akko != null)
			{
				spriteType = AssetType.AkkoSprite;
			}
			else if (kiri != null)
			{
				spriteType = AssetType.KiriSprite;
			}
			else if (villager != null)
			{
				// Uses the same enum offset as DanceOn, so the normal villager sprites must follow
				// the same VillagerType order.
				spriteType = AssetType.Villager1Sprite + (int)villager.VillagerType;
			}
			if (face != null)
			{
				entity.Face(face.Value);
			}
			// Clears any running dance emote before the sprite swap, so no dance animation keeps
			// playing on the normal sprite.
			entity.StopEmoting();
			entity.SetSprite(Assets.Get<ISprite>(spriteType));
			entity.RenderOffset = Vector2.Zero;
			entity.AnimSpeed = 1.0;
		}

		/// <summary>
		/// Runs before Script and leaves the scene in the state Script expects. Akko and Yuzu stand
		/// in their dance spots, each villager is dancing, and the two saved fields are filled in.
		/// </summary>
		public override void Setup()
		{
			Map.OverwriteTileset("village-tileset", "village-tileset-night");
			Map.MakeActiveLayer("Lanterns lit");
			Entity akko = Akko.GetEntity();
			Entity yuzu = Yuzu.GetEntity();
			Entity kiri = Kiri.GetEntity();
			// Saved before Kiri is moved; her first walk in Script steps her down until she is
			// back within 0.875 of this Z.
			this.initialKiriZ = kiri.Z;
			// Kept so the end of Yuzu's path can give Yuzu back her own sprite after DanceOff sets
			// her default one.
			this.playerSprite = yuzu.Sprite;
			yuzu.Pos3D = new Vector3(30.5, 17.0, 17.0);
			akko.Pos3D = new Vector3(32.5, 17.0, 17.0);
			akko.Visible = true;
			kiri.HasDropShadow = false;
			if (Core.GetActivePlayer() == PlayerType.Yuzu)
			{
				// Yuzu's view starts on the fixed dance spot, while Kiri's view starts on Kiri and
				// pans there during Script.
				CenterCameraOn(DanceClimaxtheAbductionofAkko.cameraLockPos);
			}
			if (Core.GetActivePlayer() == PlayerType.Kiri)
			{
				// Kiri starts 25.5 units right of Akko's spot, far off to the side, and walks in
				// during Script.
				kiri.Pos3D = new Vector3(58.0, 15.875, 15.875);
				kiri.Visible = true;
				CenterCameraOn(kiri.Position + new Vector2(0.0, -2.25));
				// On Kiri's path, Akko and Yuzu also lose their drop shadows, matching Kiri's.
				akko.HasDropShadow = (yuzu.HasDropShadow = false);
			}
			foreach (Villager villager in this.Dancers)
			{
				// Each villager is activated and shown here, and its dance animation restarts from
				// the beginning.
				villager.Activate();
				villager.Visible = true;
				this.DanceOn(villager, true, null);
			}
		}

		/// <summary>
		/// Starts one emote from the dance sprite sheet on a single entity. A speed of zero or less
		/// becomes 1.0, so a DanceMove speed of 0.0 means normal speed. A null entity is ignored,
		/// which lets the pair overload leave out Yuzu.
		/// </summary>
		private void Dance(Entity entity, int index, TimeSpan freeze, double animSpeed = 0.0)
		{
			animSpeed = ((animSpeed <= 0.0) ? 1.0 : animSpeed);
			if (entity != null)
			{
				entity.Emote(new EmoteAnim(index, freeze, animSpeed, false, false));
			}
		}

		/// <summary>
		/// Plays the same emote on both entities count times in a row. Each round starts both
		/// emotes and then yields null while either entity is still emoting, so the caller only
		/// moves on once both have finished. A count of zero or less yields nothing. Either entity
		/// may be null.
		/// </summary>
		private IEnumerable<ISceneAction> Dance(Entity yuzu, Entity partner, int index, int count, TimeSpan yuzuFreeze, TimeSpan partnerFreeze, double animSpeed = 0.0)
		{
			while (count > 0)
			{
				this.Dance(yuzu, index, yuzuFreeze, animSpeed);
				// The partner uses the same freeze value as Yuzu.
				this.Dance(partner, index, yuzuFreeze, animSpeed);
				while ((yuzu != null && yuzu.IsEmoting) || (partner != null && partner.IsEmoting))
				{
					yield return null;
				}
				count--;
			}
			yield break;
		}

		/// <summary>
		/// Moves a group of villagers through a move list, one move at a time, timed by the first
		/// villager in the list. The next move starts for everyone only when villagers[0] has
		/// stopped emoting, and then moveIndex advances by ref. Script calls this on every step of
		/// a pair dance.
		/// </summary>
		private void DanceVillagers(List<Villager> villagers, List<DanceClimaxtheAbductionofAkko.DanceMove> moves, ref int moveIndex)
		{
			// Once moveIndex passes the end, for example 6 with six moves, every call returns here
			// and the villagers stand idle until the caller sets the index back to 0.
			if (villagers == null || villagers.Count <= 0 || moveIndex < 0 || moveIndex >= moves.Count)
			{
				return;
			}
			DanceClimaxtheAbductionofAkko.DanceMove danceMove = moves[moveIndex];
			if (!villagers[0].IsEmoting)
			{
				foreach (Villager villager in villagers)
				{
					this.Dance(villager, danceMove.Emote, danceMove.Freeze, danceMove.Speed);
				}
				moveIndex++;
			}
		}

		/// <summary>
		/// Yields the cutscene's actions in order. Sections guarded by player run only on that
		/// player's path, and the shared middle runs on both paths. The dancers list is a snapshot
		/// taken once, while later loops enumerate Dancers again.
		/// </summary>
		public override IEnumerable<ISceneAction> Script()
		{
			Entity akko = Akko.GetEntity();
			Entity yuzu = Yuzu.GetEntity();
			Entity kiri = Kiri.GetEntity();
			PlayerType player = Core.GetActivePlayer();
			List<Villager> dancers = this.Dancers.ToList<Villager>();
			if (player == PlayerType.Yuzu)
			{
				Audio.PlayMusic(AssetType.MusCrickets, true, MusicTag.Base);
				yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence1("Yuzu", false));
				yield return this.Emote(Yuzu, 8, 1.0);
				yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence2("Yuzu", false));
				yield return this.Emote(Akko, 1, 1.0);
				yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence3("Yuzu", false));
				PlayMusic(AssetType.MusFestival, true);
				// Yuzu and Akko start on the first dancer's current frame, or frame 0 if there are
				// no dancers, so they move in time with the crowd.
				double villagerFrame = (dancers != null && dancers.Count > 0) ? dancers[0].AnimFrame : 0.0;
				DanceOn(akko, true, villagerFrame);
				DanceOn(yuzu, true, villagerFrame);
				yield return Pause(2.5, false, null);
			}
			if (Core.GetActivePlayer() == PlayerType.Kiri)
			{
				Audio.PlayMusic(AssetType.MusFestival, true, MusicTag.Base);
			}
			int villagerDanceIndex = 0;
			List<DanceClimaxtheAbductionofAkko.DanceMove> villagerDanceMoves = DanceClimaxtheAbductionofAkko.danceMovesVillager1;
			if (player == PlayerType.Yuzu)
			{
				// Runs two rounds, with repeatDance at 2 and then at 1; both rounds replay Akko's
				// full move list.
				for (int repeatDance = 2; repeatDance > 0; repeatDance--)
				{
					foreach (DanceClimaxtheAbductionofAkko.DanceMove danceMove in DanceClimaxtheAbductionofAkko.danceMovesAkko)
					{
						// During move 5, Yuzu is hidden and Akko is shifted one unit left; both
						// changes are undone once the move's two repeats finish.
						if (danceMove.Emote == 5)
						{
							yuzu.Visible = false;
							akko.X -= 1.0;
						}
						foreach (ISceneAction action in Dance(yuzu, akko, danceMove.Emote, danceMove.Count, danceMove.Freeze, danceMove.Freeze, danceMove.Speed))
						{
							// Called on every step the pair dance yields, so the villagers pick up
							// their next move the moment the first dancer goes idle.
							this.DanceVillagers(dancers, villagerDanceMoves, ref villagerDanceIndex);
							yield return action;
						}
						if (danceMove.Emote == 5)
						{
							yuzu.Visible = true;
							akko.X += 1.0;
						}
					}
					// Only after the first round (repeatDance 2) does Sequence4 play between the
					// rounds.
					if (repeatDance > 2)
					{
						yield return Pause(2.5, false, null);
					}
					else if (repeatDance == 2)
					{
						yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence4("Yuzu", false));
					}
					// The villager index is reset so the crowd starts its move list again in step
					// with the next round.
					villagerDanceIndex = 0;
				}
				this.DanceOff(akko, Direction.Left);
				this.DanceOff(yuzu, Direction.Right);
			}
			// Kiri is made visible on both paths, which matters for Yuzu's path, where Setup never
			// shows her.
			kiri.Visible = true;
			if (player == PlayerType.Kiri)
			{
				yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence5("Kiri", true));
				// The camera pan is started directly instead of yielded, so the script goes on to
				// Kiri's walk while the camera moves to the dance spot.
				MoveCamera(DanceClimaxtheAbductionofAkko.cameraLockPos, true, 3.0).OnStart();
			}
			if (player == PlayerType.Yuzu)
			{
				yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence6("Yuzu", false));
			}
			// Kiri walks left to X 38. While her Z is more than 0.875 below the value saved in
			// Setup, each step also moves her down, bringing her back onto the dance row.
			yield return MoveEntityTo(kiri, 38.0, Direction.Left, 1.25, delegate(Entity e)
			{
				if (kiri.Z < this.initialKiriZ - 0.875)
				{
					kiri.Move(InputDirection.Down);
				}
			});
			yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence7("Yuzu", false));
			akko.Face(kiri);
			yuzu.Face(kiri);
			// On Kiri's path this dialogue is seen from Kiri's point of view and mirrored;
			// otherwise it uses Yuzu's point of view.
			yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence8((player == PlayerType.Kiri) ? "Kiri" : "Yuzu", player == PlayerType.Kiri));
			akko.Face(yuzu);
			yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence9("Yuzu", false));
			// Akko walks off to the right, leaving her dance spot at X 32.5 free.
			yield return MoveEntityTo(akko, 48.0, Direction.Right, 1.25, null);
			double fromX = kiri.X;
			double toX = 32.5;
			double fromY = kiri.Y;
			double toY = 17.0;
			// Kiri moves to Akko's old spot, and her Y follows her progress in X so she slides
			// diagonally onto the row; Z is kept equal to Y. For example, going from X 38 to 32.5,
			// at X 35.25 the percent is (35.25 − 38)/(32.5 − 38) = 0.5, so Y is halfway to 17.
			yield return MoveEntityTo(kiri, toX, Direction.Left, 1.2, delegate(Entity e)
			{
				// Once she reaches or passes the target, she is snapped to it and all speeds are
				// zeroed. This also runs before the division whenever fromX already equals toX, so
				// the division by zero is never reached.
				if (e.X <= toX)
				{
					e.X = toX;
					e.Y = toY;
					e.Z = e.Y;
					e.SpeedY = (e.SpeedX = (e.SpeedZ = 0.0));
					return;
				}
				double percent = Calc.Clamp((kiri.X - fromX) / (toX - fromX), 0.0, 1.0);
				e.Y = Calc.Lerp(fromY, toY, percent);
				e.Z = e.Y;
			});
			yield return Pause(0.25, false, null);
			// Same frame sync as before, now for Kiri and Yuzu.
			double villagerFrame2 = (dancers != null && dancers.Count > 0) ? dancers[0].AnimFrame : 0.0;
			DanceOn(kiri, true, villagerFrame2);
			DanceOn(yuzu, true, villagerFrame2);
			yield return Dialogue(new DanceClimaxtheAbductionofAkko.Sequence10("Yuzu", false));
			// The villagers switch to their second move list, starting from its first entry.
			villagerDanceIndex = 0;
			villagerDanceMoves = DanceClimaxtheAbductionofAkko.danceMovesVillager2;
			bool stopVillagersDancing = false;
			foreach (DanceClimaxtheAbductionofAkko.DanceMove danceMove2 in DanceClimaxtheAbductionofAkko.danceMovesKiri)
			{
				// Moves 7 and 8 are Kiri's alone. Yuzu is hidden and passed as null to Dance, and
				// she stays hidden until after the loop.
				if (danceMove2.Emote > 4)
				{
					yuzu.Visible = false;
				}
				// At Kiri's last move, every villager stops dancing and plays emote 7 at quarter
				// speed, with the camera shaking. The flag stops DanceVillagers from overwriting
				// that emote on later steps.
				if (danceMove2.Emote == 8)
				{
					stopVillagersDancing = true;
					foreach (Villager villager in this.Dancers)
					{
						villager.StopEmoting();
						villager.Emote(new EmoteAnim(7, TimeSpan.FromSeconds(-1.0), 0.25, false, false));
						Camera camera = this.Camera;
						if (camera != null)
						{
							// Start is called once for each villager in the loop, each time with
							// the same strength and length.
							camera.Shake.Start(1f, Core.CamShakeFrequency, TimeSpan.FromSeconds(2.5));
						}
					}
				}
				foreach (ISceneAction action2 in Dance(yuzu.Visible ? yuzu : null, kiri, danceMove2.Emote, danceMove2.Count, danceMove2.Freeze, danceMove2.Freeze, danceMove2.Speed))
				{
					if (!stopVillagersDancing)
					{
						this.DanceVillagers(dancers, villagerDanceMoves, ref villagerDanceIndex);
					}
					yield return action2;
				}
			}
			// Once Kiri's moves end, the music changes and Yuzu reappears at Kiri's X. Kiri and
			// the villagers return to their normal sprites, with the villagers facing left.
			PlayMusic(AssetType.MusOniCrisis, true);
			yuzu.Emote(new EmoteAnim(8, TimeSpan.FromSeconds(-1.0), 1.0, false, false));
			yuzu.Visible = true;
			yuzu.X = kiri.X;
			this.DanceOff(kiri, Direction.Right);
			foreach (Villager villager in this.Dancers)
			{
				this.DanceOff(villager, Direction.Left);
			}
			// Game time when Kiri's exit begins; the villagers start fleeing 0.75 seconds later.
			TimeSpan villagerPauseStart = Time.Game;
			// On each step of Kiri's walk off to X 48, if Kiri is a Player, ForceMaxKiSpeed(false)
			// is called. After the delay, each villager gets a 3.0 speed scalar and 0.33 animation
			// speed and keeps moving in its flee direction.
			yield return MoveEntityTo(kiri, 48.0, Direction.Right, 1.35, delegate(Entity e)
			{
				Player player2 = e as Player;
				if (player2 != null)
				{
					player2.ForceMaxKiSpeed(false);
				}
				if (Time.Game - villagerPauseStart >= TimeSpan.FromSeconds(0.75))
				{
					foreach (Villager villager2 in this.Dancers)
					{
						villager2.SpeedScalar = new SpeedScalar(villager2.SpeedScalar.BaseScalar, 3.0);
						villager2.AnimSpeed = 0.33;
						villager2.Move(villager2.FleeDirection);
					}
				}
			});
			// The same flee step is repeated on every callback of this pause, so the villagers
			// keep running after Kiri's move has finished.
			yield return Pause(1.5, false, delegate(double _)
			{
				foreach (Villager villager2 in this.Dancers)
				{
					villager2.SpeedScalar = new SpeedScalar(villager2.SpeedScalar.BaseScalar, 3.0);
					villager2.AnimSpeed = 0.33;
					villager2.Move(villager2.FleeDirection);
				}
			});
			// Yuzu's path only: the villagers keep fleeing during the fade-out, then the square is
			// reset to its dark, empty state behind the black screen.
			if (player == PlayerType.Yuzu)
			{
				yield return FadeOut(0.75, true, delegate(double _)
				{
					foreach (Villager villager2 in this.Dancers)
					{
						villager2.SpeedScalar = new SpeedScalar(villager2.SpeedScalar.BaseScalar, 3.0);
						villager2.AnimSpeed = 0.33;
						villager2.Move(villager2.FleeDirection);
					}
				});
				Map.RemoveActiveLayer("Lanterns lit");
				Map.MakeActiveLayer("Lanterns unlit");
				// Removes every festival-tagged entity, going backwards so that RemoveAt does not
				// shift entries not yet checked. After this loop, Dancers yields nothing.
				for (int dancerIndex = Map.Entities.Count - 1; dancerIndex >= 0; dancerIndex--)
				{
					Entity entity = Map.Entities[dancerIndex];
					if (entity.ActivationGroup.IsString && StringHelper.CaseInsensitiveComparer.Equals(entity.ActivationGroup.ToValueString(CultureInfo.InvariantCulture), "festival-remove"))
					{
						Map.Entities.RemoveAt(dancerIndex);
					}
				}
				// DanceOff clears Yuzu's emote and offset. The saved player sprite then replaces
				// the default sprite DanceOff set, and the drop shadow, which DanceOff leaves
				// alone, is turned back on.
				this.DanceOff(yuzu, Direction.Right);
				yuzu.SetSprite(this.playerSprite);
				yuzu.HasDropShadow = true;
				yuzu.Emote(new EmoteAnim(4, 0.0, false, false));
				kiri.Visible = (akko.Visible = false);
				// The camera is centred four units right of the dance spot, which is where the
				// boot lands.
				CenterCameraOn(DanceClimaxtheAbductionofAkko.cameraLockPos + new Vector2(4.0, 0.0));
				yield return Pause(0.5, true, null);
				yield return FadeIn(0.75, true, null);
				// Spawned 8 units right of Yuzu and 15 units above her, with no gravity, so only
				// the two pause callbacks below move it.
				BigBossBootie bigboot = new BigBossBootie(Map.MakeEntID(), JVal.Null, new Vector2(yuzu.X + 8.0, yuzu.Y - 15.0));
				bigboot.Z = yuzu.Y;
				bigboot.GravityScalar = 0.0;
				bigboot.Flip();
				Core.SpawnEntity(bigboot);
				double bigbootFrom = bigboot.Y;
				double bigbootTo = yuzu.Y - 8.0;
				bool yuzuStartled = false;
				// The boot first lowers from 15 to 8 units above Yuzu over 1.5 seconds. The flag
				// makes Yuzu's startled emote start only once, on the first callback whose value
				// is 0.5 or more.
				yield return Pause(1.5, false, delegate(double p)
				{
					if (p >= 0.5 && !yuzuStartled)
					{
						yuzuStartled = true;
						yuzu.Emote(new EmoteAnim(4, TimeSpan.FromSeconds(-1.0), 1.0, false, false));
					}
					bigboot.Y = Calc.Lerp(bigbootFrom, bigbootTo, p);
				});
				yield return Pause(0.5, false, null);
				bigbootFrom = bigboot.Y;
				bigbootTo = yuzu.Y;
				// The final drop to Yuzu's Y is eased with CircleEase.In, so it starts slowly and
				// speeds up into the impact sound and a stronger, 3.0 camera shake.
				yield return Pause(0.85, false, delegate(double p)
				{
					p = ((EasingFormula)CircleEase.In).Ease(p);
					bigboot.Y = Calc.Lerp(bigbootFrom, bigbootTo, p);
				});
				AIBigBossBoot.PlayDropSound();
				this.Camera.Shake.Start(3f, Core.CamShakeFrequency, TimeSpan.FromSeconds(2.0));
				yield return Pause(2.5, false, null);
			}
			yield break;
		}

		/// <summary>
		/// On Yuzu's path this unlocks the achievement and enters the current level again; any
		/// other player goes to the Kiri aftermath map and its first scene.
		/// </summary>
		protected override void OnFinish()
		{
			if (Core.GetActivePlayer() == PlayerType.Yuzu)
			{
				Core.Achievements.Unlock(Achievement.GetAchievement("DANCE_CARD"));
				this.EnterCurrentLevel();
				return;
			}
			ChangeScene(Assets.Get<RalsaFen.Maps.Map>(AssetType.MapKiriAftermath), Scene.FromName("KirisAftermathpart1"));
		}

		/// <summary>
		/// Each entry gives an emote index, a repeat count, a speed (0.0 means normal speed, as set
		/// in Dance) and a freeze time. Move 5 repeats twice here, and Script hides Yuzu for it.
		/// </summary>
		private static readonly List<DanceClimaxtheAbductionofAkko.DanceMove> danceMovesAkko = new List<DanceClimaxtheAbductionofAkko.DanceMove>
		{
			new DanceClimaxtheAbductionofAkko.DanceMove(1, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(2, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(3, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(4, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(5, 2, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(6, 1, 0.0, TimeSpan.Zero)
		};

		/// <summary>
		/// Moves 7 and 8 get freeze times and trigger Script's special handling: Yuzu is hidden,
		/// and move 8 stops the villagers.
		/// </summary>
		private static readonly List<DanceClimaxtheAbductionofAkko.DanceMove> danceMovesKiri = new List<DanceClimaxtheAbductionofAkko.DanceMove>
		{
			new DanceClimaxtheAbductionofAkko.DanceMove(1, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(2, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(3, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(4, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(7, 1, 0.0, TimeSpan.FromSeconds(1.25)),
			new DanceClimaxtheAbductionofAkko.DanceMove(8, 1, 0.0, TimeSpan.FromSeconds(0.5))
		};

		/// <summary>
		/// The villagers' first list. Its move 5 plays at half speed; each time, the crowd steps
		/// through it once while the pair dances.
		/// </summary>
		private static readonly List<DanceClimaxtheAbductionofAkko.DanceMove> danceMovesVillager1 = new List<DanceClimaxtheAbductionofAkko.DanceMove>
		{
			new DanceClimaxtheAbductionofAkko.DanceMove(1, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(2, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(3, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(4, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(5, 1, 0.5, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(6, 1, 0.0, TimeSpan.Zero)
		};

		/// <summary>
		/// Holds the same entries as the first villager list; Script switches to it when Kiri
		/// starts dancing.
		/// </summary>
		private static readonly List<DanceClimaxtheAbductionofAkko.DanceMove> danceMovesVillager2 = new List<DanceClimaxtheAbductionofAkko.DanceMove>
		{
			new DanceClimaxtheAbductionofAkko.DanceMove(1, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(2, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(3, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(4, 1, 0.0, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(5, 1, 0.5, TimeSpan.Zero),
			new DanceClimaxtheAbductionofAkko.DanceMove(6, 1, 0.0, TimeSpan.Zero)
		};

		/// <summary>
		/// The shared camera focus: Yuzu's starting view, the target of Kiri's pan, and, shifted
		/// four units right, the ending view.
		/// </summary>
		private static readonly Vector2 cameraLockPos = new Vector2(31.5, 14.5);

		private double initialKiriZ;

		private ISprite playerSprite;

		/// <summary>
		/// One step of a dance routine, read by Script and DanceVillagers and passed to Dance.
		/// </summary>
		private readonly struct DanceMove
		{
			public DanceMove(int emote, int count, double speed, TimeSpan freeze)
			{
				this.Emote = emote;
				this.Count = count;
				this.Speed = speed;
				this.Freeze = freeze;
			}

			public readonly int Emote;

			public readonly int Count;

			public readonly double Speed;

			public readonly TimeSpan Freeze;
		}

		/// <summary>
		/// Each Sequence class adds its lines in speaking order. Each line pairs a static
		/// localizable string with a speaker name and a voice file looked up by a key built from
		/// the class's full name and the field name. Akko's greeting opens Yuzu's path.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence1.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence1.LineID1")));
			}

			[LocMetadata("Character", "Akko", true)]
			[Localizable(false, null)]
			public static string LineID1 = "Hey Yuzu! You look wonderful. Are you ready to dance?";
		}

		/// <summary>
		/// Yuzu's reply, played after Yuzu's emote 8 on her path.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 02")]
		public class Sequence2 : DialogSequence
		{
			public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence2.LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence2.LineID1")));
			}

			[LocMetadata("Character", "Yuzu", true)]
			[Localizable(false, null)]
			public static string LineID1 = "I guess so. You look nice, too.";
		}

		/// <summary>
		/// Plays just before the festival music starts and Yuzu and Akko begin dancing.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 03")]
		public class Sequence3 : DialogSequence
		{
			public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence3.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence3.LineID1")));
				lines.Add(new DialogSequence.DialogInfo(Sequence3.LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence3.LineID2")));
			}

			[LocMetadata("Character", "Akko", true)]
			[Localizable(false, null)]
			public static string LineID1 = "Thank you. Oh look, the dance is starting.";

			[LocMetadata("Character", "Yuzu", true)]
			[Localizable(false, null)]
			public static string LineID2 = "Magic paws don’t fail me now…";
		}

		/// <summary>
		/// Plays only between the two dance rounds on Yuzu's path.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 04")]
		public class Sequence4 : DialogSequence
		{
			public Sequence4(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence4.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence4.LineID1")));
			}

			[LocMetadata("Character", "Akko", true)]
			[Localizable(false, null)]
			public static string LineID1 = "Told you that I wouldn't step on your tail.";
		}

		/// <summary>
		/// Kiri's path only; both lines are given to Kiri as speaker, and the camera pan starts
		/// right after.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 05")]
		public class Sequence5 : DialogSequence
		{
			public Sequence5(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence5.LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence5.LineID1")));
				lines.Add(new DialogSequence.DialogInfo(Sequence5.LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence5.LineID2")));
			}

			[LocMetadata("Character", "Kiri", true)]
			[Localizable(false, null)]
			public static string LineID1 = "You did it, Kiri!";

			[LocMetadata("Character", "Kiri", true)]
			[Localizable(false, null)]
			public static string LineID2 = "You made your plans and now you’re going to sweep Yuzu off her feet with your amazing dance moves!";
		}

		/// <summary>
		/// Yuzu's path only, after the two dance rounds and just before Kiri walks in.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 06")]
		public class Sequence6 : DialogSequence
		{
			public Sequence6(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence6.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence6.LineID1")));
			}

			[LocMetadata("Character", "Akko", true)]
			[Localizable(false, null)]
			public static string LineID1 = "Yuzu, I…";
		}

		/// <summary>
		/// Played on both paths once Kiri has stopped at X 38.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 07")]
		public class Sequence7 : DialogSequence
		{
			public Sequence7(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence7.LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence7.LineID1")));
			}

			[LocMetadata("Character", "Kiri", true)]
			[Localizable(false, null)]
			public static string LineID1 = "The next dance belongs to me!";
		}

		/// <summary>
		/// Akko and Yuzu turn toward Kiri before this plays; Akko turns back to Yuzu after it.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 08")]
		public class Sequence8 : DialogSequence
		{
			public Sequence8(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence8.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence8.LineID1")));
				lines.Add(new DialogSequence.DialogInfo(Sequence8.LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence8.LineID2")));
				lines.Add(new DialogSequence.DialogInfo(Sequence8.LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence8.LineID3")));
				lines.Add(new DialogSequence.DialogInfo(Sequence8.LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence8.LineID4")));
			}

			[LocMetadata("Character", "Akko", true)]
			[Localizable(false, null)]
			public static string LineID1 = "You can't just...";

			[LocMetadata("Character", "Kiri", true)]
			[Localizable(false, null)]
			public static string LineID2 = "Oh, but I can. Someone just outside the village needs a healer. That is you, right?";

			[LocMetadata("Character", "Yuzu", true)]
			[Localizable(false, null)]
			public static string LineID3 = "Yeah, Akko's a great healer!";

			[LocMetadata("Character", "Kiri", true)]
			[Localizable(false, null)]
			public static string LineID4 = "Perfect! I'll keep Yuzu company while Akko does her little healer thing.";
		}

		/// <summary>
		/// Akko's farewell, played just before she walks off to the right.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 09")]
		public class Sequence9 : DialogSequence
		{
			public Sequence9(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence9.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence9.LineID1")));
			}

			[LocMetadata("Character", "Akko", true)]
			[Localizable(false, null)]
			public static string LineID1 = "Don’t worry Yuzu, I’ll be back in two shakes of a tail.";
		}

		/// <summary>
		/// Played once Kiri and Yuzu have switched to their dance sprites, right before Kiri's
		/// dance begins.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 023, Sequence 10")]
		public class Sequence10 : DialogSequence
		{
			public Sequence10(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			protected override void FillLines(List<DialogSequence.DialogInfo> lines)
			{
				lines.Add(new DialogSequence.DialogInfo(Sequence10.LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence10.LineID1")));
				lines.Add(new DialogSequence.DialogInfo(Sequence10.LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence10.LineID2")));
				lines.Add(new DialogSequence.DialogInfo(Sequence10.LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence10.LineID3")));
				lines.Add(new DialogSequence.DialogInfo(Sequence10.LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DanceClimaxtheAbductionofAkko+Sequence10.LineID4")));
			}

			[LocMetadata("Character", "Yuzu", true)]
			[Localizable(false, null)]
			public static string LineID1 = "I didn’t think you liked human festivals, Kiri. Are you here for the fish shaped pastries?";

			[LocMetadata("Character", "Kiri", true)]
			[Localizable(false, null)]
			public static string LineID2 = "No. I’m here to dance with you, Yuzu.";

			[LocMetadata("Character", "Yuzu", true)]
			[Localizable(false, null)]
			public static string LineID3 = "Oh. I didn't know that you liked to dance.";

			[LocMetadata("Character", "Kiri", true)]
			[Localizable(false, null)]
			public static string LineID4 = "It was never the right time, but now it is. Everything is perfect. I made sure of it.";
		}
	}
}
