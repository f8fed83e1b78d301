/*
 * Scene script in which Yuzu walks to x 13 and faces right, then plays a dialogue sequence from
 * her point of view, then starts her theme music only when the active player is Kiri. When the
 * scene finishes, a tutorial text area is shown on the map. The nested Sequence1 holds the
 * localizable lines and pairs each one with a voice-over file.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript
{
	public class Level1YuzusFirstMessage : Scene
	{
        public override IEnumerable<ISceneAction> Script()
		{
            yield return this.MoveEntityTo(Yuzu.GetEntity(), x: 13, Direction.Right);
            yield return this.Dialogue(new Sequence1("Yuzu"));
            // Because Script is an iterator, this check and the music run only after the dialogue
            // action has been yielded back.
            if (Core.GetActivePlayer() == PlayerType.Kiri) {
                PlayMusic(AssetType.MusThemeYuzu);
            }
        }

		/// <summary>
		/// Called after the scene is finished playing. Useful for setting states after the scene is done.
		/// </summary>
		protected override void OnFinish()
		{
			this.ShowTutorialText(this.Map);
		}

		/// <summary>
		/// Looks up the text area by the name tutorialTextArea on the given map.
		/// </summary>
		private void ShowTutorialText(MapInstance map)
		{
			TextArea.ShowTextAreaWithName(map, "tutorialTextArea");
		}

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 003, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored) { }

            [Localizable, LocMetadata("Character", "Yuzu")]
            public static string LineID1 = "Wow! The human world is really different from the realms of gods and spirits.";
            [Localizable, LocMetadata("Character", "Yuzu")]
            public static string LineID2 = "I can just tell that it's going to be full of new friends, adventures, and delicious foods!";

            protected override void FillLines(List<DialogInfo> lines)
            {
                // Voice-over keys follow the pattern namespace, outer type, '+', nested type, then
                // the line field's name.
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.Level1YuzusFirstMessage+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.Level1YuzusFirstMessage+Sequence1.LineID2")));
            }
        }
	}
}
