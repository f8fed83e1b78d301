/*
 * Plays a Samurai conversation as a sequence of scene actions. Script yields the shared Samurai
 * cutscene opening, then the ten-line exchange in Sequence1, then the shared closing, and only
 * after that Yuzu's single line in Sequence2. Each nested sequence keeps its lines as static
 * string fields. In FillLines it pairs each line with its speaker and a voice-over file, looked up
 * by that line's fully qualified field name.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    public class YuzutalkstotheSamuraiduringtheEarthWorld : Scene
    {
        /// <summary>
        /// This is an iterator, so each action is handed back one at a time and the body resumes
        /// only when the caller asks for the next one, keeping the steps in exactly this order.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            // SeenBefore is passed through unchanged; how it is used lies inside SamuraiChat.
            foreach (ISceneAction action in SamuraiChat.StartCutscene(this, SeenBefore))
                yield return action;
            // Yuzu is the point-of-view character, with the default unmirrored setting.
            yield return Dialogue(new Sequence1("Yuzu"));
            // The shared closing runs before Sequence2, so Yuzu's last line comes after it.
            foreach (ISceneAction action in SamuraiChat.EndCutscene(this))
                yield return action;
            yield return Dialogue(new Sequence2("Yuzu"));
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 029, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// Each field holds one line's text, and the field's name is what keys its voice-over
            /// lookup in FillLines.
            /// </summary>
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID1 = "Pelteno! Why have you returned?";
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID2 = "Uhh… I was just in the neighborhood. You seemed lonely last time I saw you, so I thought that I would say hi.";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID3 = "Of course I am lonely, your kind caused my death.";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID4 = "Now I am forced to haunt this crumbling building for all eternity.";
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID5 = "I’m pretty sure that isn’t true. I read that ghosts can move on once they resolve their unfinished business.";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID6 = "Business that I can never resolve, because I am bound to this place!";
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID7 = "Oh. Well maybe I can help?";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID8 = "You, a pelteno, wish to help free me from this torment?";
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID9 = "Of course. I have a lot going on right now, but I still want to help you.";
            [Localizable(false), LocMetadata("Character", "Samurai")]
            public static string LineID10 = "I will consider your offer. For now, I grow weary, pelteno.";

            /// <summary>
            /// Only forwards the point-of-view character and mirroring flag to DialogSequence.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }


            /// <summary>
            /// Appends one DialogInfo per line, in spoken order, with the text, the speaker and a
            /// voice-over file. The speaker is written here a second time, apart from the
            /// LocMetadata attribute on the field, so giving a line to another character means
            /// changing both.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                // The key built here reads
                // RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiduringtheEarthWorld+Sequence1.LineID1,
                // with + between the outer and nested class as in .NET type names. Because nameof
                // is used, renaming the class, sequence or field changes which voice-over file is
                // requested.
                lines.Add(new DialogInfo(LineID1, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID5))));
                lines.Add(new DialogInfo(LineID6, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID6))));
                lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID7))));
                lines.Add(new DialogInfo(LineID8, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID8))));
                lines.Add(new DialogInfo(LineID9, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID9))));
                lines.Add(new DialogInfo(LineID10, "Samurai", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence1) + "." + nameof(LineID10))));
            }
        }
        /// <summary>
        /// Sequence2 follows the same pattern with a single Yuzu line.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 029, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false), LocMetadata("Character", "Yuzu")]
            public static string LineID1 = "Okay. I guess I’ll be back in two shakes of a tail!";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }


            protected override void FillLines(List<DialogInfo> lines)
            {
                // Sequence2 appears in the key, so this LineID1 does not collide with Sequence1's
                // LineID1.
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen) + "." + nameof(Scenes) + "." + nameof(MainScript) + "." + nameof(YuzutalkstotheSamuraiduringtheEarthWorld) + "+" + nameof(Sequence2) + "." + nameof(LineID1))));
            }
        }
    }
}
