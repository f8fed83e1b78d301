/*
 * Plays the Samurai's farewell as a sequence of scene actions. After the shared cutscene opening
 * and a nine-line exchange, the ghost entity is frozen and a voice-over plays. The ghost then
 * cycles through numbered palettes over a timed span before it is hidden. OnFinish settles the
 * outcome: it hides the ghost again, reveals the first arena chest on the map unless it is already
 * visible, records a game flag and unlocks an achievement.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Sprites;

namespace RalsaFen.Scenes.MainScript
{
    public class YuzutalkstotheSamuraipartwaythroughthefireworld : Scene
    {
        /// <summary>
        /// Code between yields runs only when the caller resumes the iterator, so the entity
        /// changes below happen after the dialogue action and the pause have been handed back.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            foreach (ISceneAction action in SamuraiChat.StartCutscene(this, SeenBefore))
                yield return action;
            yield return Dialogue(new Sequence1("Yuzu"));

            // The ghost entity is fetched once and reused for the freeze, the palette flash and
            // the final hide.
            Entity entity = Ghost.GetEntity();
            yield return Pause(0.67);
            // With AnimSpeed at zero the animation stops advancing, so the ghost stays on whatever
            // frame ResetAnimation leaves it.
            entity.AnimSpeed = 0;
            entity.ResetAnimation();
            // This voice-over is named by a fixed file key, not by the nameof scheme used for
            // dialogue lines.
            Audio.PlayVoiceOver(Assets.VO.MakeFilePath("yamamoto-026"));

            // Flash funny and then disappear
            string[] palettes = Palette.GetPaletteNamesStartingWith("samurai-pass");
            // With no matching palettes, both the flash and the hide are skipped, and the ghost
            // stays visible until OnFinish hides it.
            if (palettes != null && palettes.Length > 0)
            {
                // elapsed counts game time since the flash began and is the only changing input to
                // progress, with 3.0 passed as the span.
                TimeSpan elapsed = TimeSpan.Zero;
                // The only exit is progress reaching 1, so the loop depends on Time.GameElapsed
                // adding up frame by frame.
                while (true)
                {
                    double progress = Calc.Alpha(elapsed, 3.0, true);
                    if (progress >= 1.0)
                        break;

                    // The index is floor(progress * count), which stays in 0..count-1 while progress < 1.
                    // With 4 palettes, progress 0.6 gives floor(2.4) = 2, so "samurai-pass2". The name
                    // is rebuilt from the index rather than read from the array, so the palettes
                    // must be numbered from 0 with no gaps.
                    entity.Pal = Palette.GetPalette(Calc.Floor(progress * palettes.Length).ToStringCached("samurai-pass{0}"));
                    // Yielding null hands back control for one step with no action. elapsed is
                    // advanced only afterwards, so the first palette is chosen at zero elapsed
                    // time.
                    yield return null;
                    elapsed += Time.GameElapsed;
                }
                // The ghost is hidden once the span is over, before the closing pause.
                entity.Visible = false;
            }

            yield return Pause(1.0);
        }

        protected override void OnFinish()
        {
            // The ghost is hidden here regardless of what Script did, which also covers the case
            // where no palettes were found.
            Ghost.GetEntity().Visible = false;

            // Only the first ArenaChest in Map.Entities is considered. If it is already visible
            // the loop stops without touching it; otherwise it is activated, then revealed, and
            // the loop stops. Later chests are never checked.
            foreach (Entity e in Map.Entities)
                if (e is ArenaChest ac)
                {
                    if (ac.Visible)
                        break;
                    ac.Activate();
                    ac.Reveal();
                    break;
                }
            // The flag is added only when both the game state and its flag collection exist;
            // otherwise it is skipped, while the achievement below is unlocked either way.
            if (Core.GameState != null && Core.GameState.Flags != null)
                Core.GameState.Flags.Add("Obtained Kyo's letter");
            Core.Achievements.Unlock(Achievement.GetAchievement("GHOST_WHISPERER"));
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 043, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID1 = "I’m back!";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID2 = "You return for the final time.";
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID3 = "What do you mean? I’ll visit again.";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID4 = "No, pelteno, you will not. I have a charge, a simple enough task for one such as you.";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID5 = "Once you agree, I will pass on to the afterlife.";
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID6 = "Already?";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID7 = "Yes. I have written a letter to my son, telling him what I want him to know. You will deliver it for me, yes?";
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID8 = "I guess, but I’ll miss our talks if you go.";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID9 = "To my surprise, I think that I will miss them as well, odd pelteno girl! Farewell!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }


            /// <summary>
            /// Nine entries are added in spoken order, and the speaker names repeat the LocMetadata
            /// attributes. Voice-over keys take the form
            /// RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraipartwaythroughthefireworld+Sequence1.LineID4,
            /// so renaming any named type or field changes which file is requested.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID5))));
                lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID6))));
                lines.Add(new DialogInfo(LineID7, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID7))));
                lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID8))));
                lines.Add(new DialogInfo(LineID9, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraipartwaythroughthefireworld) + "+" + nameof(Sequence1) + "." + nameof(LineID9))));
            }
        }
    }
}
