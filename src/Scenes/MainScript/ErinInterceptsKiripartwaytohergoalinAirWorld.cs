/*
 * Sets up and plays a short exchange in which Erin stops Kiri partway through the air world, then
 * drops the player back into the level. Setup places both characters on the "erin-air" map,
 * pacifies Erin, hides Kiri's minion and starts looping music. Script yields one dialogue built
 * from Sequence1, and OnFinish re-enters the current level.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Dialogue with Erin when Kiri has gone far into the air world level
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class ErinInterceptsKiripartwaytohergoalinAirWorld : Scene
    {
        public override string MapFile => "erin-air";
        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            Entity player = Kiri.GetEntity();
            // The as cast gives null if the entity is not a RalsaFen.Entities.Erin, and the next
            // assignment would then throw, so this map must supply one.
            RalsaFen.Entities.Erin erin = Erin.GetEntity() as RalsaFen.Entities.Erin;
            player.X = 14;
            erin.X = 18;
            erin.Pacify();
            // The type pattern hides the minion only when the player entity really is a Kiri; any
            // other entity keeps its minion state.
            if (player is RalsaFen.Entities.Kiri kiri)
                kiri.Minion.Visible = false;
            PlayMusic(AssetType.MusThemeKiri2, loop: true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Kiri"));
        }
        
        protected override void OnFinish()
        {
            EnterCurrentLevel();
        }
        
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 058, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "If we keep meeting like this, I’m going to start thinking you have a crush on me, Erin!";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID2 = "I... uhh... Prepare yourself for my ultimate ability, Spirit Rush!";

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinAirWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinAirWorld+Sequence1.LineID2")));
            }
        }
    }

}
