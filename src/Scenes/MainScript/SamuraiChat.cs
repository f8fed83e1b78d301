/*
 * Chooses which samurai conversation Yuzu gets from world flags, runs that conversation inline and
 * then suppresses its flag. It also provides the shared start and end helpers used by the
 * individual samurai cutscenes. HasValidScene sets the priority Earth, Water, Ice, Air, Fire. Air
 * and Fire also need the Elder flag. IsEmpty is derived from the same check, so once every set
 * flag has been suppressed, the scene reports itself empty.
 */
using Franca;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    public class SamuraiChat : Scene
    {
        public override void Setup()
        {
            // A null GameState counts as the letter flag being absent, so the chest is hidden.
            if (Core.GameState?.HasFlag("Obtained Kyo's letter") != true)
            {
                foreach (var entity in Map.Entities)
                    if (entity is ArenaChest chest)
                    {
                        chest.Visible = false;
                        // Only the first ArenaChest found is hidden.
                        break;
                    }
            }
        }

        public const string EarthSceneFlag = "SamuraiChatEarth";
        public const string WaterSceneFlag = "SamuraiChatWater";
        public const string IceSceneFlag = "SamuraiChatIce";
        public const string AirSceneFlag = "SamuraiChatAir";
        public const string FireSceneFlag = "SamuraiChatFire";
        private const int particleFPS = 6;

        public override IEnumerable<ISceneAction> Script()
        {
            string sceneType;
            // The boolean result is ignored. When nothing is valid, sceneType is null, no case
            // matches and scene stays null.
            HasValidScene(out sceneType);
            Scene scene = null;
            switch (sceneType)
            {
                case EarthSceneFlag:
                    scene = new YuzutalkstotheSamuraiduringtheEarthWorld();
                    break;
                case WaterSceneFlag:
                    scene = new YuzutalkstotheSamuraiaftertheWaterWorld();
                    break;
                case IceSceneFlag:
                    scene = new YuzutalkstotheSamuraiaftertheIceWorld();
                    break;
                case AirSceneFlag:
                    // Without the Elder flag, scene stays null and the script ends with nothing
                    // played.
                    if (Core.GameState?.HasFlag("Yuzu talked to Elder about Kyo") != true)
                        break;
                    scene = new YuzutalkstotheSamuraiinAirWorld();
                    break;
                case FireSceneFlag:
                    if (Core.GameState?.HasFlag("Yuzu talked to Elder about Kyo") != true)
                        break;
                    scene = new YuzutalkstotheSamuraipartwaythroughthefireworld();
                    break;
            }

            if (scene == null)
                yield break;

            // The chosen scene's actions are yielded through this one, so they play as part of
            // SamuraiChat.
            foreach (var action in scene.Script())
                yield return action;
            scene.Finish();
            // Suppressing the flag removes it from HasValidScene. The next visit picks the next
            // flag in priority order, or IsEmpty becomes true.
            Core.GameState.SuppressCutscene(sceneType);
        }

        /// <summary>
        /// Stops Yuzu, pauses and walks her to 46 facing right. When seenBefore is true, she only
        /// waves and returns without summoning the ghost, so callers must then skip EndCutscene.
        /// Otherwise the optional dialogue plays before the ghost appears.
        /// </summary>
        public static IEnumerable<ISceneAction> StartCutscene(Scene scene, bool seenBefore, DialogSequence preDialogue = null)
        {
            var yuzu = scene.Yuzu.GetEntity();
            var ghost = scene.Ghost.GetEntity();

            yuzu.SpeedX = 0;
            yield return scene.Pause();
            yield return scene.MoveEntityTo(yuzu, 46, Direction.Right);
            if (seenBefore)
            {
                yield return scene.Emote(yuzu, (int)YuzuAnim.Wave);
                yield break;
            }

            if (preDialogue != null)
                yield return scene.Dialogue(preDialogue);

            // The poof runs at particleFPS, which is 6, and the pause lasts one frame of it (1/6
            // s, about 0.167 s) before the ghost sprite is shown.
            Core.SpawnParticle(AssetType.ParticleGhostLordPoof, ghost.Position, false, false, particleFPS, false, false);
            Audio.PlaySound(AssetType.SfxPoof, 2);
            yield return scene.Pause(1.0/particleFPS);

            ghost.SetSprite(Assets.Get<ISprite>(AssetType.GhostLordSprite));
            ghost.AnimSpeed = 1;
            ghost.Visible = true;

            yield return scene.Pause();
        }

        /// <summary>
        /// Reverses the summon: the ghost poofs, and after one particle frame it is hidden.
        /// </summary>
        public static IEnumerable<ISceneAction> EndCutscene(Scene scene)
        {
            var ghost = scene.Ghost.GetEntity();
            Core.SpawnParticle(AssetType.ParticleGhostLordPoof, ghost.Position, false, false, particleFPS, false, false);
            Audio.PlaySound(AssetType.SfxPoof, 2);
            yield return scene.Pause(1.0 / particleFPS);

            ghost.Visible = false;

            yield return scene.Pause();
        }

        public bool HasValidScene(out string type)
        {
            if (Core.GetActivePlayer() != PlayerType.Yuzu)
            {
                type = null;
                return false;
            }

            // A scene counts only when its flag is set and it has not been suppressed yet.
            bool earth = Core.GameState.Flags.Contains(EarthSceneFlag) && !Core.GameState.IsSuppressedCutscene(EarthSceneFlag);
            bool water = Core.GameState.Flags.Contains(WaterSceneFlag) && !Core.GameState.IsSuppressedCutscene(WaterSceneFlag);
            bool ice = Core.GameState.Flags.Contains(IceSceneFlag) && !Core.GameState.IsSuppressedCutscene(IceSceneFlag);
            bool air = Core.GameState.Flags.Contains(AirSceneFlag) && !Core.GameState.IsSuppressedCutscene(AirSceneFlag);
            bool fire = Core.GameState.Flags.Contains(FireSceneFlag) && !Core.GameState.IsSuppressedCutscene(FireSceneFlag);

            // Checks run from highest priority down. If Earth and Fire are both valid, Earth is
            // returned first.
            if (earth)
            {
                type = EarthSceneFlag;
                return true;
            }

            if (water)
            {
                type = WaterSceneFlag;
                return true;
            }

            if (ice)
            {
                type = IceSceneFlag;
                return true;
            }

            // Air and Fire also need "Yuzu talked to Elder about Kyo". Without it, an Air flag is
            // passed over and Fire can still be returned.
            if (air && Core.GameState?.HasFlag("Yuzu talked to Elder about Kyo") == true)
            {
                type = AirSceneFlag;
                return true;
            }

            if (fire && Core.GameState?.HasFlag("Yuzu talked to Elder about Kyo") == true)
            {
                type = FireSceneFlag;
                return true;
            }

            type = null;
            return false;
        }

        public override bool CanSuppress => false;
        public override bool CanSkip => false;
        /// <summary>
        /// Recomputed on every read from the current game flags.
        /// </summary>
        public override bool IsEmpty => !HasValidScene(out _);
    }
}
