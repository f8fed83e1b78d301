/*
 * Plays Kiri's victory cutscene on kiri-cave2. Setup kills the Oni at once with its death audio
 * marked as played, places Kiri eight units left of it with an invisible minion, starts the
 * victory music and removes any "start fight" trigger. Script plays one line and waits out Kiri's
 * victory emote. It then shows the stage-clear text until the game reports input; canSkip turns
 * false at that point, and CanSkip reports it. OnFinish changes to the MapKiriTutorial1 map.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes;
using RalsaFen.Scenes.Actions;
using RalsaFen.Scenes.MainScript;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Kiri has defeated the oni.
    /// </summary>
    [SceneProperties(
        ForceDefaultPlayerSprite = true)]
    public class CutsceneKiridefeatedtheOni : Scene
    {
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 013, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "If you ever hurt any one I love again, you won’t get off so lightly, beast!";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiridefeatedtheOni+Sequence1.LineID1")));
            }
        }

        /// <summary>
        /// Whether the entire script can be skipped.
        /// </summary>
        private bool canSkip;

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
            // canSkip is reset here because Script clears it once the stage-clear text is shown.
            canSkip = true;

            var oni = (Oni)Character.GetEntity("Oni");
            oni.Delurk();
            oni.DeathAudioPlayed = true;
            oni.Die();

            var kiri = (RalsaFen.Entities.Kiri)Kiri.GetEntity();
            var kiriMinion = kiri.SpawnMinion(false, false, true);
            kiriMinion.Visible = false;
            // Kiri's position is relative to the Oni: with the Oni at x 20, Kiri starts at x 12.
            kiri.X = oni.X - 8;

            PlayMusic(AssetType.MusVictory, true);

            // Remove the "start fight" trigger.
            for(int i = Map.SpecialAreas.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps RemoveAt from shifting entries not yet visited. Every
                // trigger named "start fight" in any letter case is removed.
                var trigger = Map.SpecialAreas[i] as Trigger;
                if(trigger != null && StringHelper.CaseInsensitiveComparer.Equals(trigger.Name, "start fight"))
                {
                    Map.SpecialAreas.RemoveAt(i);
                }
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var kiri = (RalsaFen.Entities.Kiri)Kiri.GetEntity();

            yield return Dialogue(new Sequence1("Kiri"));
            // The duration is -1 second. The wait below stops when IsEmoting is false or
            // IsEmotePermaFrozen is true.
            kiri.Emote(new EmoteAnim(kiri.VictoryEmote, TimeSpan.FromSeconds(-1), kiri.VictoryAnimSpeed, false, false));
            while(kiri.IsEmoting && !kiri.IsEmotePermaFrozen)
            {
                yield return null;
            }

            // Without a Game mode, the stage-clear wait is skipped and the script ends after the
            // emote.
            var game = Core.CurrentMode as Game;
            if(game != null)
            {
                game.ShowStageClearText = true;
                // From this point CanSkip returns false, until Setup runs again.
                canSkip = false;
                while(true)
                {
                    // This loop yields one null action at a time until HasInputThisFrame is true;
                    // there is no timeout.
                    if(game.HasInputThisFrame)
                    {
                        break;
                    }

                    yield return null;
                }
            }

            if(game != null)
            {
                // The text is hidden again after the input, before OnFinish changes scene.
                game.ShowStageClearText = false;
            }
        }

        protected override void OnFinish()
        {
            // Unlike MapFile, the next map is looked up by asset type rather than by file name.
            ChangeScene(Assets.Get<Map>(AssetType.MapKiriTutorial1));
        }

        public override bool CanSkip
        {
            get
            {
                return canSkip;
            }
        }
    }
}
