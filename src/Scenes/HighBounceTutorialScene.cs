/*
 * An empty, unskippable scene with no activation condition. SceneManager finishes it as soon as it
 * starts, and finishing shows the text area named highBounceTutorial.
 */
using EntityShim = RalsaFen.Entities.Entity;
using PlayerShim = RalsaFen.Entities.Player;
using RalsaFen.Entities;
using RalsaFen.Maps;
using System.Collections;
using System.Collections.Generic;

namespace RalsaFen.Scenes {
	public class HighBounceTutorialScene : Scene {
		public override IEnumerable<ISceneAction> Script() {
			yield break;
		}

		protected override void OnFinish() {
			TextArea.ShowTextAreaWithName(Map, "highBounceTutorial");
		}

		public override bool CanSuppress => false;
		public override bool CanSkip => false;
		public override bool IsEmpty => true;
		public override bool StopAllPlayerThings => false;
	}
}
