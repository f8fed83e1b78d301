/*
 * Plays the scene on map oniff2 that hands the fight to Kiri after Yuzu is knocked down. Setup
 * shows Yuzu injured and Akko in the same emote-4 call the Kiri knockback scene uses while she
 * heals. It also places Kiri beside Yuzu, gives every KaminoSoul its initial HP, and switches the
 * oni to its FinalBoss type. Script runs a dialogue and a victory pose facing the oni, then a
 * short line. OnFinish loads the Kiri final fight map.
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
    public class FinaleYuzuGetsKnockedDown : Scene
    {
        public override string MapFile
        {
            get
            {
                return "oniff2";
            }
        }

        public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

        public override void Setup()
        {
            Yuzu yuzu = Yuzu.GetEntity() as Yuzu;
            Kiri kiri = Kiri.GetEntity() as Kiri;
            Entity akko = Akko.GetEntity();
            Oni oni = Character.GetEntity("Oni", true) as Oni;

            yuzu.SetSprite(Assets.Get<ISprite>(AssetType.YuzuInjuredSprite));
            akko.Emote(new EmoteAnim(4, 0.67, false, true));

            // Kiri stands 2 units left of Yuzu, unmirrored. With Yuzu at X = 12, Kiri is at X =
            // 10.
            kiri.X = yuzu.X - 2;
            kiri.Mirror = false;

            // Nothing is removed here, so a forward foreach is used. Each soul's HP is reset by
            // SetInitialHP before the fight.
            foreach (Entity entity in Map.Entities)
            {
                KaminoSoul soul = entity as KaminoSoul;
                if (soul != null)
                {
                    soul.SetInitialHP();
                }
            }

            // The type is set before Activate, the same order the awakening scene uses with NoAI.
            oni.Type = OniType.FinalBoss;
            oni.Activate();
        }

        public override IEnumerable<ISceneAction> Script()
        {
            Yuzu.GetEntity();
            Kiri kiri = Kiri.GetEntity() as Kiri;
            Akko.GetEntity();
            Oni oni = Character.GetEntity("Oni", true) as Oni;

            yield return Dialogue(new Sequence1("Kiri", false));

            kiri.Face(oni);
            // Kiri faces the oni first. The loop then yields until her pose ends or is permanently
            // frozen, so the closing line plays on the held pose.
            kiri.Emote(new EmoteAnim(2, TimeSpan.FromSeconds(-1), kiri.VictoryAnimSpeed, false, false));
            while (kiri.IsEmoting && !kiri.IsEmotePermaFrozen)
            {
                yield return null;
            }

            yield return Dialogue(new Sequence2("Kiri", true));
        }

        protected override void OnFinish()
        {
            ChangeScene(Assets.Get<RalsaFen.Maps.Map>(AssetType.MapFinalFightKiri), null);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 066, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Is she…";

            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID2 = "Don’t worry, I can heal her. Now go be my hero!";

            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID3 = "For you, always.";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Line text and speaker are paired with a voice file. The file is found through a
            /// hand-written key naming this nested class and field.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleYuzuGetsKnockedDown+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleYuzuGetsKnockedDown+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleYuzuGetsKnockedDown+Sequence1.LineID3")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 066, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Time to end this!";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleYuzuGetsKnockedDown+Sequence2.LineID1")));
            }
        }
    }
}
