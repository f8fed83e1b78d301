/*
 * An unskippable scene that may start only when the player is in a Bootie vehicle. Because it is
 * empty, SceneManager finishes it as soon as it starts, and finishing shows the text area named
 * bootStompTutorial.
 */
using EntityShim = RalsaFen.Entities.Entity;
using PlayerShim = RalsaFen.Entities.Player;
using RalsaFen.Entities;
using RalsaFen.Maps;
using System.Collections;
using System.Collections.Generic;

namespace RalsaFen.Scenes {
	public class BootStompTutorialScene : Scene, IConditionalScene {
		public override IEnumerable<ISceneAction> Script() {
			yield break;
		}

		protected override void OnFinish() {
			TextArea.ShowTextAreaWithName(Map, "bootStompTutorial");
		}

		public bool CanActivate(PlayerShim player) {
			if (player == null) return false;
			return player.VehicleType == VehicleType.Bootie;
		}

		public override bool CanSuppress => false;
		public override bool CanSkip => false;
		public override bool IsEmpty => true;
		public override bool StopAllPlayerThings => false;
	}
}
