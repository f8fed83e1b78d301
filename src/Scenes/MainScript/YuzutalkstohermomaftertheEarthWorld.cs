/*
 * A dialogue-only intermission on the "intermission-earth" map. Setup starts the Yuzu theme,
 * Script yields one dialogue of seventeen lines between the speaker tags "Yuzu" and "Yumi", and
 * OnFinish moves on by building AdvanceToPortalRealm with 100 and calling Finish on it. Unlike the
 * guardian scene before it, Setup places no entities and changes no AI, so the scene relies on
 * whatever the map and base Scene set up. This scene is reached from
 * YuzudefeatedtheEarthGuardian.OnFinish, which pairs it with the MapIntermissionEarth asset.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzutalkstohermomaftertheEarthWorld : Scene
    {
        /// <summary>
        /// Must name the same map as the MapIntermissionEarth asset that the previous scene loads
        /// when it starts this one.
        /// </summary>
        public override string MapFile => "intermission-earth";

        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        /// <summary>
        /// Only music is started here; the scene positions no entities and looks none up.
        /// </summary>
        public override void Setup()
        {
            PlayMusic(AssetType.MusThemeYuzu);
        }

        /// <summary>
        /// A single yield, so the scene finishes as soon as this one dialogue ends.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Yuzu"));
        }

        protected override void OnFinish()
        {
            // This is the only code difference from the water intermission's OnFinish: 100 here,
            // 101 there. The meaning of the number belongs to AdvanceToPortalRealm.
            new AdvanceToPortalRealm(100).Finish();
        }

        /// <summary>
        /// Localization order label: scene 032, sequence 01, the only sequence in this scene.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 032, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// As in the other scenes, each field's name becomes part of its voice-over key, and
            /// its LocMetadata character should match the speaker tag given for it in FillLines.
            /// </summary>
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Mom! I’ve been trying to reach you forever!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID2 = "Sorry Sweetie. I’ve been really busy with this mission. How are you?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 = "Awful! Didn’t Dad tell you?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID4 = "About your quest? He did. It sounds very exciting, Dear.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID5 = "I... it’s kind of fun, and I got to meet the Earth Guardian, but I’m really worried about Akko.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID6 = "Oh, he’s nice. Did he show you his weapon collection?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID7 = "Kind of, I guess, but what about Akko?";

            /// <summary>
            /// LineID8 and LineID9 are both Yumi's, so they play back to back with the same
            /// speaker. LineID13 to LineID15 do the same.
            /// </summary>
            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID8 = "I’m sure she’ll be fine. I remember dating two girls when I was younger.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID9 = "Then one of them got jealous and things became even more interesting!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID10 = "Oh. Right, you did do that… a few times.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID11 = "Uh-huh. Once it was even three girls, and there was that time it was two girls and a boy…";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID12 = "Um… right, so, maybe you know how to fix things? It’s a huge mess, and they’re my two best friends.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID13 = "In my experience these things work out eventually.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID14 = "For now, just enjoy yourself! You’re only young and single for so long.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID15 = "Sooner or later, you’ll find your princess, and then it will be a whole new set of adventures.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID16 = "I guess... I should really get going. Bye Mom!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID17 = "Goodbye, Sweetie. I’m sure that we’ll talk again in two shakes of a tail.";

            /// <summary>
            /// povChar and povMirrored are passed straight to DialogSequence. Script always passes
            /// "Yuzu" and leaves povMirrored at false.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// Seventeen entries in field order: seven for "Yuzu" (1, 3, 5, 7, 10, 12, 16) and ten
            /// for "Yumi".
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                // Keys use the '+' nested-type form under this scene's class name, e.g.
                // "...YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID1".
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID9")));
                lines.Add(new DialogInfo(LineID10, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID10")));
                lines.Add(new DialogInfo(LineID11, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID11")));
                lines.Add(new DialogInfo(LineID12, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID12")));
                lines.Add(new DialogInfo(LineID13, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID13")));
                // Together with the lines around it, this gives Yumi three lines in a row
                // (LineID13 to LineID15).
                lines.Add(new DialogInfo(LineID14, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID14")));
                lines.Add(new DialogInfo(LineID15, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID15")));
                lines.Add(new DialogInfo(LineID16, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID16")));
                // The final line. The dialogue ends on Yumi, and after it Script has nothing more
                // to yield.
                lines.Add(new DialogInfo(LineID17, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheEarthWorld+Sequence1.LineID17")));
            }
        }
    }

} 
