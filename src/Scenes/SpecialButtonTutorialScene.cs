using EntityShim = RalsaFen.Entities.Entity;
using PlayerShim = RalsaFen.Entities.Player;
using RalsaFen.Entities;
using RalsaFen.Maps;
using System.Collections;
using System.Collections.Generic;

namespace RalsaFen.Scenes {
	/// <summary>
	/// Empty conditional scene that opens the special-button tutorial when it finishes.
	/// </summary>
	public class SpecialButtonTutorialScene : Scene, IConditionalScene {
		public override IEnumerable<ISceneAction> Script() {
			yield break;
		}

		protected override void OnFinish() {
			TextArea.ShowTextAreaWithName(Map, "specialButtonTutorial");
		}

		/// <summary>
		/// Null player never activates; otherwise only while the player is super.
		/// </summary>
		public bool CanActivate(PlayerShim player) {
			if (player == null) return false;
			return player.IsSuper;
		}

		public override bool CanSuppress => false;
		public override bool CanSkip => false;
		public override bool IsEmpty => true;
		public override bool StopAllPlayerThings => false;
	}
}
