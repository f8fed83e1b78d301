/*
 * Plays Kiri's first meeting with the cat merchant on map "2-m1". Setup records in the game
 * state's flags that the active player has met the merchant. Script then yields a single dialogue
 * action built from the nested Sequence1. Sequence1 holds the twelve spoken lines as static
 * strings, and its FillLines turns them, in order, into DialogInfo entries that pair each text
 * with a speaker name and a voice-over file. OnFinish is not overridden here, so no extra step
 * such as re-entering a level is added when the scene ends.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
    public class CatMerchantmeetsKiri : Scene
    {
        public override string MapFile => "2-m1";
        /// <summary>
        /// The scene is restricted to Kiri, which matches the "Kiri" point of view passed in Script
        /// and the lines written for her.
        /// </summary>
        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            // The flag key comes from the active player rather than a hard-coded Kiri, so
            // CatMerchant decides the flag's name. The flag is added during setup rather than in
            // response to any dialogue line.
            Core.GameState.Flags.Add(CatMerchant.GetMetMerchantFlag(Core.GetActivePlayer()));
        }
        
        public override IEnumerable<ISceneAction> Script()
        {
            // The "Kiri" argument sets the point-of-view character, and povMirrored keeps its
            // default of false.
            yield return Dialogue(new Sequence1("Kiri"));
        }

        /// <summary>
        /// The label given to this attribute is a plain string, so renaming the class or the
        /// sequence does not change it.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 047, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            /// <summary>
            /// Each field's LocMetadata Character value is written separately from the speaker
            /// string given for the same line in FillLines, so a change to one must be copied to
            /// the other.
            /// </summary>
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID1 = "Well met, Lady Kiri. I am a merchant and have many wares that you will need on your quest.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID2 = "I’m not going on a quest! I’m just going to fix this misunderstanding. Also, how did you know my name?";
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID3 = "A good merchant stays well informed, and the name of the heir of a pelteno high lord is hardly a secret.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID4 = "I guess it isn’t, but I’m still not going on a quest.";
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID5 = "Perhaps you will, and perhaps you won’t, but I fear that your tail will remain quite twisted for a time.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID6 = "My tail is just fine, merchant.";
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID7 = "Many speak of your fine tail, indeed.";
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID8 = "Know that a great reward awaits at the end of your quest, though perhaps not one you expected.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID9 = "Yeah. Thanks for whatever that was, I guess.";
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID10 = "You are very welcome. Despite your acerbic tone, I am rooting for you.";
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID11 = "Please accept this small gift, an example of what I can provide, as a token of my genuine well wishes.";
            [Localizable(false), LocMetadata("Character", "Cat", true)]
            public static string LineID12 = "I’ll be in the village whenever you need more aid.";
            
            /// <summary>
            /// The order of the Add calls is the order of the list the base class receives. Each
            /// voice-over key is the nested type's full name, with '+' between the outer and inner
            /// class as in .NET reflection names, followed by the field name. These keys are
            /// literal strings, so renaming the scene, the sequence or a LineID field leaves them
            /// pointing at the old names. LineID7 and LineID8 are both spoken by Cat and remain two
            /// separate entries.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID9")));
                lines.Add(new DialogInfo(LineID10, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID10")));
                lines.Add(new DialogInfo(LineID11, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID11")));
                lines.Add(new DialogInfo(LineID12, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CatMerchantmeetsKiri+Sequence1.LineID12")));
            }
        }
    }
    
}
