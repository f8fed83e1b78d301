/*
 * Stages a short cutscene on map "2-8" in which Yuzu stands next to the Earth Guardian entity,
 * four dialogue blocks play with a Yuzu emote between each pair, and then the game moves to the
 * earth intermission scene. Setup runs first: it places both entities, calms the guardian and
 * starts the music. Script then yields its actions in a fixed order: dialogue 1, emote, dialogue
 * 2, emote, dialogue 3, emote, dialogue 4. OnFinish ends the chain by loading the next map and
 * scene. Each nested sequence keeps its line texts in static fields and, in FillLines, pairs every
 * text with a speaker tag and a voice-over key.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzudefeatedtheEarthGuardian : Scene
    {
        public override string MapFile => "2-8";

        /// <summary>
        /// Locked to Yuzu, which fits Setup calling Yuzu.GetEntity() and every sequence being built
        /// with "Yuzu" as its point of view.
        /// </summary>
        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        public override void Setup()
        {
            // Only X is set on each entity, so both keep whatever Y they already had; Yuzu at 14
            // and the guardian at 18 stand four units apart.
            Entities.Entity yuzu = Yuzu.GetEntity();
            Entities.Entity earthGuardian = Character.GetEntity("EarthGuardian");
            yuzu.X = 14;
            earthGuardian.X = 18;

            // The as-cast gives null when the guardian's type does not implement IPacifiable, and
            // the ?. then skips Pacify instead of throwing, so the scene still runs with a
            // guardian that cannot be pacified.
            var pac = earthGuardian as Entities.IPacifiable;
            pac?.Pacify();
            // The guardian is activated and then handed a null AI, so no AI object is assigned to
            // it while the dialogue plays.
            earthGuardian.Activate();
            earthGuardian.SetAI(null);

            PlayMusic(AssetType.MusThemeYuzu);
        }

        /// <summary>
        /// Because this is an iterator, no sequence object is built until the consumer asks for the
        /// next action. Each Emote passes a YuzuAnim value cast to int and the same final argument
        /// 1.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Yuzu"));
            yield return Emote(Yuzu, (int)YuzuAnim.ThumbsUp, 1);
            yield return Dialogue(new Sequence2("Yuzu"));
            yield return Emote(Yuzu, (int)YuzuAnim.Offended, 1);
            yield return Dialogue(new Sequence3("Yuzu"));
            yield return Emote(Yuzu, (int)YuzuAnim.AngryPose, 1);
            yield return Dialogue(new Sequence4("Yuzu"));
        }

        /// <summary>
        /// Loads the earth intermission map from the asset store and pairs it with a new
        /// YuzutalkstohermomaftertheEarthWorld, whose own MapFile is "intermission-earth"; the
        /// asset and that key must keep naming the same map.
        /// </summary>
        protected override void OnFinish()
        {
            ChangeScene(Assets.Get<Maps.Map>(AssetType.MapIntermissionEarth), new YuzutalkstohermomaftertheEarthWorld());
        }

        /// <summary>
        /// Localization order label: scene 031, sequence 01. The three later sequences count up 02
        /// to 04 under the same scene number.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 031, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// The field name is part of the voice-over key built in FillLines. Renaming a field, a
            /// nested class or the scene class therefore changes the key passed to
            /// Assets.VO.GetFile.
            /// </summary>
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "So, did I do well enough to get the Earth Blessing?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID2 = "Yes, you are worthy, not that I ever doubted it.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID3 = "I could sense your strong elemental affinity even before our battle.";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// Lines show in the order they are added. The speaker tag passed here is written out
            /// separately from the field's LocMetadata character, so the two stay in step only by
            /// hand.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                // The key is built as namespace, dot, scene class, '+', nested class, dot, field.
                // That matches the .NET full-name form of a nested type, e.g.
                // "...YuzudefeatedtheEarthGuardian+Sequence1.LineID1".
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence1.LineID3")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 031, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Thanks, so umm... how does the blessing work?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID2 = "I will give you a rare mushroom infused with the power of the Earth, which you will eat.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID3 = "If all goes well, your latent potential will be unlocked.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID4 = "I do love mushrooms!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID5 = "Some are unable to contain the power and die, but you…";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// Five lines; Earth speaks three of them (LineID2, LineID3, LineID5) and Yuzu speaks
            /// LineID1 and LineID4.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence2.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence2.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence2.LineID5")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 031, Sequence 03")]
        public class Sequence3 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "That's delicious…";

            public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// A single line, shown between the Offended emote and the AngryPose emote in Script.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence3.LineID1")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 031, Sequence 04")]
        public class Sequence4 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Whoah! That really packs a punch!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID2 = "Um… quite so. Congratulations on your successful attunement. You really are your mother’s daughter, aren’t you?";

            public Sequence4(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// The closing exchange; after it Script has nothing more to yield, and the scene moves
            /// on to OnFinish.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence4.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzudefeatedtheEarthGuardian+Sequence4.LineID2")));
            }
        }
    }

} 
