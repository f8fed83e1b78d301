/*
 * Has Yuzu remark on the ghosts once she is on the ground, then exits to the overworld. Script
 * yields until Yuzu's entity reports OnGround and plays two lines; OnFinish then calls
 * ExitToOverworld(true). IsEmpty is true whenever the active player is not Yuzu.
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
    public class YuzuremarkstoherselfafterEarthWorldGhostHouse : Scene
    {
        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 028, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Fighting all those ghosts makes me think of that grumpy ghost.";
            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "I should go to the village and check on him, since he seems so unhappy.";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuremarkstoherselfafterEarthWorldGhostHouse+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuremarkstoherselfafterEarthWorldGhostHouse+Sequence1.LineID2")));
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            Entities.Entity ent = Yuzu.GetEntity();
            // Each pass yields null while the entity is airborne; if it never lands, the script
            // stays in this loop.
            while(ent.OnGround == false)
            {
                yield return null;
            }

            yield return Dialogue(new Sequence1("Yuzu"));
        }

        protected override void OnFinish()
        {
            ExitToOverworld(true);
        }

        public override bool IsEmpty
        {
            get
            {
                // This is worked out again on every read from the active player, so its value
                // changes if the player is swapped.
                return Core.GetActivePlayer() != PlayerType.Yuzu;
            }
        }
    }
}
