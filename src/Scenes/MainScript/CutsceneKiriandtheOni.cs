/*
 * Plays a short cutscene on the kiri-cave2 map and requires Kiri as the player. Setup hides the
 * Oni with Lurk and NoAI, puts Kiri at x 1.5 with an invisible minion, starts the crisis music and
 * removes every trigger named "start fight". Script walks Kiri right and plays one line. It then
 * waits for the Oni to stop lurking and for Kiri's emote to end, and plays a second line. OnFinish
 * changes scene to the kiri-cave2 map.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Scenes.MainScript;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Kiri faces off with the Oni.
    /// </summary>
    [SceneProperties(
        ForceDefaultPlayerSprite = true)]
    public class CutsceneKiriandtheOni : Scene
    {
        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 012, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Get out here, you filthy creature!";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                // The voice file key spells out this nested class's full name followed by the
                // field name, so it names this exact line.
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriandtheOni+Sequence1.LineID1")));
            }
        }

        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 012, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "You! You hurt someone I care about, and now it’s time for payback!";

            public Sequence2(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriandtheOni+Sequence2.LineID1")));
            }
        }

        /// <summary>
        /// This is the X at which the walk in Script is clamped; the per-frame callback pins Kiri
        /// here and zeroes her speed once she reaches or passes it.
        /// </summary>
        private const double KiriStopX = 6.75;

        /// <summary>
        /// The map the scene takes place in.
        /// </summary>
        public override string MapFile
        {
            get
            {
                return "kiri-cave2";
            }
        }

        /// <summary>
        /// The player this scene needs to iniate.
        /// </summary>
        public override PlayerType? RequiredPlayer
        {
            get
            {
                return PlayerType.Kiri;
            }
        }

        /// <summary>
        /// Runs once before the script engine is created.
        /// </summary>
        public override void Setup()
        {
            // The Oni starts lurking here; Script later calls Delurk and then waits on IsLurking.
            var oni = (Oni)Character.GetEntity("Oni");
            oni.Lurk();
            oni.Type = OniType.NoAI;

            // The direct cast throws InvalidCastException if the returned entity is not the Kiri
            // entity type.
            var kiri = (RalsaFen.Entities.Kiri)Kiri.GetEntity();
            var kiriMinion = kiri.SpawnMinion(false, false, true);
            kiriMinion.Visible = false;
            // Kiri starts at x 1.5, well left of KiriStopX at 6.75.
            kiri.X = 1.5;

            PlayMusic(AssetType.MusOniCrisis, true);

            // Remove the "start fight" trigger.
            for(int i = Map.SpecialAreas.Count - 1; i >= 0; i--)
            {
                // Walking from the end lets RemoveAt run inside the loop without skipping the
                // entry that shifts into index i. Every matching trigger is removed, not just the
                // first.
                var trigger = Map.SpecialAreas[i] as Maps.Trigger;
                // Entries that are not Maps.Trigger become null through 'as' and are kept. Names
                // are matched in any letter case.
                if(trigger != null && StringHelper.CaseInsensitiveComparer.Equals(trigger.Name, "start fight"))
                {
                    Map.SpecialAreas.RemoveAt(i);
                }
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            Entity kiri = Kiri.GetEntity();

            // Whenever the callback runs and Kiri's X is 6.75 or more, X is pinned to 6.75 and
            // SpeedX set to 0. For example, X 6.9 becomes 6.75.
            yield return MoveEntityTo(kiri, 5.0, Direction.Right, (e) =>
                {
                    if(kiri.X >= KiriStopX)
                    {
                        kiri.X = KiriStopX;
                        kiri.SpeedX = 0.0;
                    }
                });

            yield return Dialogue(new Sequence1("Kiri"));
            var oni = (Oni)Character.GetEntity("Oni");
            // Delurk(false) starts the Oni's emergence, and the loop below yields null actions
            // until IsLurking turns false.
            oni.Delurk(false);
            while(oni.IsLurking)
            {
                yield return null;
            }

            // Only Player entities carry VictoryAnimSpeed; any other entity plays the emote at
            // speed 1.0.
            double animSpeed = kiri is RalsaFen.Entities.Player ? ((RalsaFen.Entities.Player)kiri).VictoryAnimSpeed : 1.0;
            // The emote is given a duration of -1 second. The wait below ends when IsEmoting is
            // false or IsEmotePermaFrozen is true, so a held emote does not stall the script.
            kiri.Emote(new EmoteAnim(2, TimeSpan.FromSeconds(-1), animSpeed, false, false));
            while(kiri.IsEmoting && !kiri.IsEmotePermaFrozen)
            {
                yield return null;
            }

            yield return Dialogue(new Sequence2("Kiri"));
        }

        protected override void OnFinish()
        {
            // This is the same map file that MapFile names.
            ChangeScene(Assets.GetMap("kiri-cave2"));
        }
    }
}
