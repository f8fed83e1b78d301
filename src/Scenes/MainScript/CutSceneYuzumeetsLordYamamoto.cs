/*
 * Plays Yuzu's meeting with the samurai ghost on map "1-3i". When Yuzu is the active player, the
 * shared SamuraiChat helpers walk her into place and, on a first viewing, summon the ghost. The
 * three-line exchange then plays and the ghost is dismissed. Any other active player only walks to
 * the same spot and plays a victory emote. The two nested sequences hold the spoken lines, each
 * paired with a voice file, and OnFinish sends the game back to the overworld.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    public class CutSceneYuzumeetsLordYamamoto : Scene
    {
        public override string MapFile => "1-3i";

        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;
        public override bool CanSuppress => false;

        public override System.Collections.Generic.IEnumerable<ISceneAction> Script()
        {
            if (Core.GetActivePlayer() == PlayerType.Yuzu)
            {
                // When SeenBefore is true, StartCutscene only waves and returns early, so
                // Sequence1 is never shown and the ghost is never summoned.
                foreach (var action in SamuraiChat.StartCutscene(this, SeenBefore, new Sequence1("Yuzu")))
                    yield return action;

                // EndCutscene makes the ghost vanish, so it is run only on the first-viewing path,
                // where StartCutscene made the ghost visible.
                if (!SeenBefore)
                {
                    yield return Dialogue(new Sequence2("Yuzu"));
                    foreach (var action in SamuraiChat.EndCutscene(this))
                        yield return action;
                }
            }
            else
            {
                yield return MoveEntityTo(ActivePlayerEntity, 46, Direction.Right);

                var player = ActivePlayerEntity as Player;
                // Falls back to emote 1 at speed 1 when the active entity is not a Player.
                var emote = player?.VictoryEmote ?? 1;
                var speed = player?.VictoryAnimSpeed ?? 1;
                yield return Emote(ActivePlayerEntity, emote, speed);
            }
        }

        protected override void OnFinish()
        {
            ExitToOverworld(true);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 016, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID1 = "Hello? Lord Yamamoto?";

            protected override void FillLines(List<DialogInfo> lines)
            {
                // The voice key mirrors the nested type name with '+', for example
                // "RalsaFen.Scenes.MainScript.CutSceneYuzumeetsLordYamamoto+Sequence1.LineID1", so
                // renaming the class, sequence or field changes which file is looked up.
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutSceneYuzumeetsLordYamamoto)}+Sequence1.{nameof(LineID1)}")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 016, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false), LocMetadata(nameof(Character), "Samurai")]
            public static string LineID1 = "A pelteno! Your kind plagues me even in death!";
            [Localizable(false), LocMetadata(nameof(Character), "Yuzu")]
            public static string LineID2 = "Uh. I’m just here to give you a letter, no plaguing involved, honest.";
            [Localizable(false), LocMetadata(nameof(Character), "Samurai")]
            public static string LineID3 = "Very well! You may leave the letter and go!";

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Samurai", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutSceneYuzumeetsLordYamamoto)}+Sequence2.{nameof(LineID1)}")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutSceneYuzumeetsLordYamamoto)}+Sequence2.{nameof(LineID2)}")));
                lines.Add(new DialogInfo(LineID3, "Samurai", Assets.VO.GetFile($"{nameof(RalsaFen)}.{nameof(Scenes)}.{nameof(MainScript)}.{nameof(CutSceneYuzumeetsLordYamamoto)}+Sequence2.{nameof(LineID3)}")));
            }
        }
    }
}
