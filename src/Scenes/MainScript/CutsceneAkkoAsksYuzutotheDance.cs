/*
 * Plays a two-part conversation in Akko's shop where Akko asks Yuzu to the spring dance. Yuzu
 * waves between the two dialogue sequences. The scene requires Yuzu and forces the default player
 * sprite through its properties. When the script ends, OnFinish enters the current level. Each
 * nested sequence declares its lines as static fields tagged with a speaker, then adds them in
 * order with the voice file found under a key built from the type and field names.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// ForceDefaultPlayerSprite is set as a scene property here and is not read anywhere in this
    /// class.
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class CutsceneAkkoAsksYuzutotheDance : Scene
    {
        public override string MapFile => "akko-shop-map";

        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        public override IEnumerable<ISceneAction> Script()
        {
            // The steps run in order: all six Sequence1 lines, then the wave emote, then
            // Sequence2. Moving the Emote changes where the wave lands in the conversation.
            yield return Dialogue(new Sequence1("Yuzu"));
            // YuzuAnim.Wave is cast to the int emote index that Emote takes.
            yield return Emote(Yuzu, (int)YuzuAnim.Wave);
            yield return Dialogue(new Sequence2("Yuzu"));
        }

        protected override void OnFinish()
        {
            // After the dialogue, control goes to the current level instead of the overworld.
            EnterCurrentLevel();
        }

        /// <summary>
        /// The order label "Scene 020, Sequence 01" ranks this sequence for localization. Sequence2
        /// uses "Sequence 02", so the two sort in playback order.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 020, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            /// <summary>
            /// Each line field is marked Localizable(false) and carries its speaker in LocMetadata.
            /// FillLines passes the same speaker name again, so the two must be kept in step when a
            /// line is reassigned.
            /// </summary>
            [Localizable(false), LocMetadata(nameof(Character), "Akko")]
            public static string LineID1 = "Hey Yuzu. Can I ask you something?";
            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID2 = "Yes! I do want more mochi ice cream!";
            [Localizable(false), LocMetadata(nameof(Character), "Akko")]
            public static string LineID3 = "I guess, but I wanted to ask you about something more important.";
            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID4 = "More important than snacks?";
            [Localizable(false), LocMetadata(nameof(Character), "Akko")]
            public static string LineID5 = "Uh-huh.";
            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID6 = "Ask away! A messenger of Inari is ready for anything!";

            /// <summary>
            /// The lines alternate Akko and Yuzu from LineID1 to LineID6. Dialog shows them in the
            /// order they are added to the list, not in field order.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                // The key resolves to
                // "RalsaFen.Scenes.MainScript.CutsceneAkkoAsksYuzutotheDance+Sequence1.LineID1".
                // Because it is built with nameof, renaming a field or class changes which voice
                // file is requested.
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence1.{nameof(LineID1)}")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence1.{nameof(LineID2)}")));
                lines.Add(new DialogInfo(LineID3, "Akko", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence1.{nameof(LineID3)}")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence1.{nameof(LineID4)}")));
                lines.Add(new DialogInfo(LineID5, "Akko", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence1.{nameof(LineID5)}")));
                lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence1.{nameof(LineID6)}")));
            }
        }

        /// <summary>
        /// Plays after the wave and finishes the exchange with Yuzu agreeing to go to the dance.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 020, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false), LocMetadata(nameof(Character), "Akko")]
            public static string LineID1 = "I really like you, and I was hoping that we could go to the spring dance together.";
            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID2 = "But I uh… I don't know any human dances, Akko…";
            [Localizable(false), LocMetadata(nameof(Character), "Akko")]
            public static string LineID3 = "That’s okay, I don’t mind taking the lead!";
            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID4 = "I don’t know…";
            [Localizable(false), LocMetadata(nameof(Character), "Akko")]
            public static string LineID5 = "It will be lots of fun, and don’t worry, I won’t step on your tail!";
            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID6 = "I guess. It does sound kind of fun when you put it that way. I'll do it!";

            /// <summary>
            /// Same pattern as Sequence1, but every key uses "+Sequence2", so Sequence2's LineID1
            /// maps to a different voice file from Sequence1's LineID1.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence2.{nameof(LineID1)}")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence2.{nameof(LineID2)}")));
                lines.Add(new DialogInfo(LineID3, "Akko", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence2.{nameof(LineID3)}")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence2.{nameof(LineID4)}")));
                lines.Add(new DialogInfo(LineID5, "Akko", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence2.{nameof(LineID5)}")));
                lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutsceneAkkoAsksYuzutotheDance)}+Sequence2.{nameof(LineID6)}")));
            }
        }
    }
}
