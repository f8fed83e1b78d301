/*
 * Plays Yuzu's first meeting with Cat on map 2-m1 and requires Yuzu as the player. Setup adds the
 * met-merchant flag for the active player to the game state before any line plays. Script then
 * runs one nine-line dialogue from Yuzu's point of view. The scene adds no OnFinish and leaves
 * CanSkip and CanSuppress to the base Scene.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes.Actions;
using RalsaFen.Scenes.MainScript;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Meeting Cat.
    /// </summary>
    public class YuzumeetstheCatMerchant : Scene
    {
        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 027, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// Each LineID field holds one line's text and names its speaker in LocMetadata.
            /// FillLines repeats that speaker name alongside the voice key for the field.
            /// </summary>
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID1 = "Greetings, young pelteno. I am a traveling merchant, who goes where he is needed.";
            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "Hi! I’m Yuzu, what’s your name?";
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID3 = "I go by many names in many places.";
            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID4 = "That’s kind of cryptic. Do you sell sesame cookies?";
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID5 = "No, but I do sell things that can open the way to closed places, or to grant you strength in your quest.";
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID6 = "In fact I have a small sample of such for you now.";
            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID7 = "Thanks! I guess that everyone knows about what happened by now, huh?";
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID8 = "Many have heard, yes. I should not keep you from your quest. Good luck!";
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID9 = "Seek me in the village, when you have need of my wares.";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Lines play in the order added, LineID1 to LineID9, with speakers Cat, Yuzu, Cat,
            /// Yuzu, Cat, Cat, Yuzu, Cat, Cat. Each voice key is this nested class's full name
            /// followed by the field name.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetstheCatMerchant+Sequence1.LineID9")));
            }
        }

        public override string MapFile => "2-m1";

        public override PlayerType? RequiredPlayer
        {
            get
            {
                return PlayerType.Yuzu;
            }
        }

        public override void Setup()
        {
            // The flag is built by CatMerchant.GetMetMerchantFlag from the active player, which
            // RequiredPlayer makes Yuzu, and it is added before Script runs.
            Core.GameState.Flags.Add(CatMerchant.GetMetMerchantFlag(Core.GetActivePlayer()));
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The dialogue is seen from Yuzu's point of view, with mirroring off by default.
            yield return Dialogue(new Sequence1("Yuzu"));
        }
    }
}
