/*
 * Plays the scene in which Yuzu wakes up after the oni falls, on the same map as the Kiri
 * knockback scene. Setup clears the fight state: it removes Cutscene triggers, drops the named
 * boulder layer at once through its script, and removes every KaminoSoul. It also puts the oni
 * down with NoAI and lines the three characters up, then starts victory music. Script powers Yuzu
 * back up, runs two dialogues with Kiri and Akko emotes between them, and cannot be skipped.
 */
using System;
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes.Actions;
using RalsaFen.Sprites;

namespace RalsaFen.Scenes.MainScript
{
    public class FinaleOniIsDownYuzuAwakens : Scene
    {
        public override string MapFile
        {
            get
            {
                return "oniff";
            }
        }

        public override PlayerType? RequiredPlayer { get { return PlayerType.Yuzu; } }

        public override void Setup()
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited. Every
            // Trigger of type Cutscene is removed from the map's special areas.
            for (int i = Map.SpecialAreas.Count - 1; i >= 0; i--)
            {
                Trigger trigger = Map.SpecialAreas[i] as Trigger;
                if (trigger != null && trigger.Type == TriggerType.Cutscene)
                {
                    Map.SpecialAreas.RemoveAt(i);
                }
            }
            Yuzu yuzu = Yuzu.GetEntity() as Yuzu;
            Kiri kiri = Kiri.GetEntity() as Kiri;
            Entity akko = Akko.GetEntity();
            Oni oni = Character.GetEntity("Oni", true) as Oni;

            // The layer is fetched by its name string. The script function is called only when
            // both the layer and its Runtime exist.
            var boulder = Map.GetLayer("Large boulder the size of a small boulder", true);
            if (boulder != null && boulder.Runtime != null)
            {
                boulder.Runtime.Call(boulder.Script, "dropinstant");
            }

            // Same backwards removal, for every KaminoSoul entity.
            for (int i = Map.Entities.Count - 1; i >= 0; i--)
            {
                if (Map.Entities[i] is KaminoSoul)
                {
                    Map.Entities.RemoveAt(i);
                }
            }
            // The oni goes through Die, DeathAudioPlayed and PrepForFinalBoop, and its type is
            // changed to NoAI before Activate is called.
            oni.Die();
            oni.DeathAudioPlayed = true;
            oni.PrepForFinalBoop();
            oni.Type = OniType.NoAI;
            oni.Activate();
            Map.KillPlaneOffset = 20;

            // Spaces the group 2 units apart from Akko's new spot. With Akko at 30 she moves to
            // 22, Kiri to 20 and Yuzu to 18. Kiri and Akko then face Yuzu, and Yuzu faces Kiri.
            akko.X -= 8;
            kiri.X = akko.X - 2;

            yuzu.SetSprite(Assets.Get<ISprite>(AssetType.YuzuInjuredSprite));
            yuzu.X = kiri.X - 2;
            kiri.Face(yuzu);
            akko.Face(yuzu);
            yuzu.Face(kiri);

            PlayMusic(AssetType.MusVictory, true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            Yuzu yuzu = Yuzu.GetEntity() as Yuzu;
            Kiri kiri = Kiri.GetEntity() as Kiri;
            Entity akko = Akko.GetEntity();
            Character.GetEntity("Oni", true);

            yield return Pause(1);
            // Yuzu is set to YuzuFox first so PowerUp has a state to change from to YuzuDefault.
            yuzu.State = PlayerState.YuzuFox;
            yuzu.PowerUp(PlayerState.YuzuDefault);
            // Emote 12 starts with 0 as its second argument and is held through a half-second
            // pause. It is then restarted with 1 and waited on until it ends.
            yuzu.Emote(new EmoteAnim(12, 0, false, false));
            yield return Pause(0.5);
            yuzu.Emote(new EmoteAnim(12, 1, false, false));
            while (yuzu.IsEmoting)
            {
                yield return null;
            }
            yield return Pause(0.5);

            yield return Dialogue(new Sequence1("Yuzu", false));

            // The loop needs both conditions at once: Kiri's emote has reached its permanently
            // frozen state and Akko's emote has ended. Only then are both stopped before the next
            // dialogue.
            kiri.Emote(new EmoteAnim(1, TimeSpan.FromSeconds(-1), 1, false, false));
            akko.Emote(new EmoteAnim(1, 1, false, false));

            while (!kiri.IsEmotePermaFrozen || akko.IsEmoting)
                yield return null;

            kiri.StopEmoting();
            akko.StopEmoting();

            yield return Dialogue(new Sequence2("Yuzu", false));
        }

        protected override void OnFinish()
        {
        }

        public override bool CanSkip
        {
            get
            {
                return false;
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 067, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID1 = "Yuzu, how are you feeling?";

            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "I’m okay! Better than the last time that mushroom hit me.";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleOniIsDownYuzuAwakens+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleOniIsDownYuzuAwakens+Sequence1.LineID2")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 067, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "She must be fine, if she’s making jokes that bad…";

            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID2 = "Okay Yuzu, are you ready to knock down that oni?";

            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 = "Of course, my clan are all about the punching!";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleOniIsDownYuzuAwakens+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleOniIsDownYuzuAwakens+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleOniIsDownYuzuAwakens+Sequence2.LineID3")));
            }
        }
    }
}
