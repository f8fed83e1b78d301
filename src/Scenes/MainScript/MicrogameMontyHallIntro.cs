/*
 * Starts the mini-game music in Setup, then plays Cat's two-line introduction to the door game,
 * seen from the "Merchant" point of view with mirroring on. It adds no OnFinish behaviour, and
 * CanSuppress returns false.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Scenes.Actions;
using RalsaFen.Dialogue;
using RalsaFen.Scenes.MainScript;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Cat introduces the door microgame.
    /// </summary>
    public class MicrogameMontyHallIntro : Scene
    {
        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 070, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID1 = "Let’s play a game!";

            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID2 = "Behind one door is a useful item. Behind the others, a single coin. Which door would you like to open?";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(System.Collections.Generic.List<DialogInfo> lines)
            {
                // Lines play in the order they are added: LineID1, then LineID2. Each is voiced by
                // the file keyed by this class and field name.
                lines.Add(new DialogInfo(LineID1, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.MicrogameMontyHallIntro+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.MicrogameMontyHallIntro+Sequence1.LineID2")));
            }
        }

        public override void Setup()
        {
            PlayMusic(AssetType.MusMiniGameA, true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The point of view is "Merchant", mirrored, although the speaker named on each line
            // is "Cat".
            yield return Dialogue(new Sequence1("Merchant", true));
        }

        public override bool CanSuppress
        {
            get
            {
                return false;
            }
        }
    }
}
