/*
 * Runs the scripted opening of a miniboss fight, which cannot be skipped or suppressed. Setup
 * marks projectiles owned by a player as dead. Script then yields steps one at a time: a pause, a
 * camera move, a walk of the player-side entity, a slam that swaps map layers with a camera shake,
 * a boss emote and boss music. The boss is activated only as the final step.
 */
using RalsaFen.Entities;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Scenes
{
	public class GhostArmorMiniboss : Scene
	{
		public override void Setup()
		{
			foreach (var entity in Map.Entities)
			{
				// Only projectiles whose owner is a player are flagged, so projectiles with any
				// other owner survive into the scene.
				if (entity is IOwnedProjectile projectile && projectile.Owner is Entities.Player)
				{
					entity.Dead = true;
				}
			}
		}

		public override IEnumerable<ISceneAction> Script()
		{
			var yuzu = Yuzu.GetEntity();
			var boss = Character.GetEntity("miniboss");

			if (yuzu == null)
			{
				// For debugging.
				yuzu = boss.Map.GetNearestPlayer(boss.X, boss.Y, double.MaxValue);
			}

			yuzu.SpeedX = 0;

			yield return Pause(1);
			var center = Character.GetEntity("center");
			// The camera targets an entity named "center" if one exists; otherwise it targets the
			// midpoint, so yuzu at x 30 and the boss at x 50 give x 40.
			Vector2 campos = center != null ? center.Position : (yuzu.Position + boss.Position) / 2.0;

			MoveCamera(campos, true).OnStart();
			// The callback stops yuzu at x 37.5, zeroing its speed, if it reaches or passes that
			// point during the move.
			yield return MoveEntityTo(yuzu, 35.25, Direction.Right, (e) =>
			{
				if (yuzu.X >= 37.5)
				{
					yuzu.SpeedX = 0;
					yuzu.X = 37.5;
				}
			});

			Map.RemoveActiveLayer("Drop Floor");
			Map.MakeActiveLayer("Door");
			Audio.PlaySound(AssetType.SfxSlam);
			yield return ShakeCamera(2.5f, Core.CamShakeFrequency, System.TimeSpan.FromSeconds(1), null);
			yield return Emote(boss, 15, 1.33);
			PlayMusic(AssetType.MusBoss, true);

			boss.Activate();
		}

		public override bool CanSuppress { get { return false; } }

		public override bool CanSkip { get { return false; } }
	}
}
