using RalsaFen.Dialogue;
using RalsaFen.Entities;
using System.Collections.Generic;

namespace RalsaFen.Scenes {
	/// <summary>
	/// Scene that plays a single dialogue from GetDialog, turned toward the player.
	/// </summary>
	public abstract class SimpleDialog : Scene {
		public Entity DialogEntity { get; set; }

		protected abstract DialogSequence GetDialog();

		public override void Setup() {
			FacePlayer(DialogEntity);
		}

		/// <summary>
		/// Copies the speaker's mirroring onto the dialogue when DialogEntity is set; with no
		/// entity the dialogue keeps its own PovMirrored value.
		/// </summary>
		public override IEnumerable<ISceneAction> Script() {
			var dialog = GetDialog();
			if (DialogEntity != null) {
				dialog.PovMirrored = DialogEntity.Mirror;
			}
			yield return this.Dialogue(dialog);
		}

		public override bool CanSkip => false;
		public override bool CanSuppress => false;
	}
}
