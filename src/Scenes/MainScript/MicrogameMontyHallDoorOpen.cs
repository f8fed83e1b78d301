/*
 * Plays Cat's one-line offer to reveal a door. Afterwards, in OnFinish, it asks the current Game,
 * if there is one, to reveal a door through DoorGameReveal. CanSuppress returns false.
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
    /// Cat offers to reveal one of the doors in the door microgame.
    /// </summary>
    public class MicrogameMontyHallDoorOpen : Scene
    {
        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 071, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Cat", true)]
            public static string LineID1 = "Allow me to reveal the prize behind one of the others, and you can switch or not, as you please!";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(System.Collections.Generic.List<DialogInfo> lines)
            {
                // The voice key combines this nested class's full name with the field name.
                lines.Add(new DialogInfo(LineID1, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.MicrogameMontyHallDoorOpen+Sequence1.LineID1")));
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The point of view is "Merchant" with mirroring on, while the line itself is
            // attributed to "Cat".
            yield return Dialogue(new Sequence1("Merchant", true));
        }

        protected override void OnFinish()
        {
            // The reveal happens only after the dialogue ends, and is skipped without error when
            // the current mode is not a Game.
            if(Core.CurrentMode is Game game)
            {
                game.DoorGameReveal();
            }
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
