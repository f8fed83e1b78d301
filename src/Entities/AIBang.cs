/*
 * Animates a bang block when it is bonked and spawns the block's contents. Bonk records the time
 * and starts a pop-out coroutine for the spawned entity. Each frame the routine bobs the block
 * upward for 0.2 s (not for downward blocks) and resumes the pop-out coroutines, dropping those
 * that have finished.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Maps;
using Franca;
using Coroutines;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class AIBang : BaseAI, IBangAI {
		public AIBang(Entity parent, bool down = false) : base(parent) {
			bang = parent as BangBlock;
			this.down = down;
		}

		protected override IEnumerable<int> Routine() {
			Vector2 baseRenderOffset = Parent.RenderOffset;

			while (true) {
				if (bonkTime > TimeSpan.Zero && !down) {
					TimeSpan elapsed = Time.Game - bonkTime;
					if ((elapsed = Time.Game - bonkTime) < bonkDuration) {
						// The offset follows half a sine wave and peaks at 4.8 up halfway through
						// the 0.2 s; it is floored to whole units.
						Parent.RenderOffset = new Vector2(baseRenderOffset.X, baseRenderOffset.Y - Math.Sin(elapsed.TotalSeconds / bonkDuration.TotalSeconds * Calc.PI) * 4.8).Floor();
					} else {
						Parent.RenderOffset = baseRenderOffset;
						bonkTime = TimeSpan.Zero;
					}
				}

				if (spawnCo != null) {
					// The list is walked backwards so that RemoveAt does not skip the next
					// coroutine.
					for (int i = spawnCo.Count - 1; i >= 0; i--) {
						if (spawnCo[i].Resume().Status == CoStatus.Dead) {
							spawnCo.RemoveAt(i);
						}
					}
				}

				yield return 1;
			}
		}

		public void Bonk(Entity bonkSource) {
			bonkTime = Time.Game;

			if (spawnCo == null)
				spawnCo = new List<Coroutine<int>>();
			string key = bang.SpawnType ?? string.Empty;
			JVal spawnData = bang.SpawnData;

			// The bonker's identity falls back from Name to ActorName to the active player's
			// number as a string.
			string bonker = bonkSource.Name;
			if (bonker.IsNullOrEmpty())
				bonker = bonkSource.ActorName;
			if (bonker.IsNullOrEmpty())
				bonker = StringCache.ToStringCached(Core.GameState.ActivePlayer, (int)Core.GameState.ActivePlayer);
			// A bonker other than the block's CompatibleWith (compared case-insensitively) may get
			// a substitute type from a string spawn property named "incompatible-<bonker>"; if
			// there is none, the normal type stays.
			if (!bonker.IsNullOrEmpty() && !bang.CompatibleWith.IsNullOrEmpty()
			 && !StringHelper.CaseInsensitiveComparer.Equals(bonker, bang.CompatibleWith)) {
				string incompatKey = StringCache.Format("incompatible-{0}", bonker);
				foreach (KeyValuePair<string, JVal> spawnProp in spawnData.Pairs) {
					if (spawnProp.Key == incompatKey && spawnProp.Value.IsString) {
						key = (string) spawnProp.Value;
						break;
					}
				}
			}
				
			Entity ent = RalsaFen.Maps.TiledMapReader.CreateEntityFromType(key, spawnData, Parent.Position, MapInstanceExtensions.MakeEntID(Parent.Map));
			if (ent != null) {
				// The entity is spawned inactive so that the pop-out coroutine controls its
				// emergence.
				ent.DoNotAutoActivate = true;
				Core.SpawnEntity(ent);

				Coroutine<int> co = Parent is IBangCustomPopOut popout
					? popout.PopOut(ent, down)
					: Coroutine.Create(PowerUp.PopOutOfBlock(ent, down));
				spawnCo.Add(co);
			} else {
				Console.WriteLine("Bang block tried to spawn unknown or null entity type '{0}'", key);
				// Even when creation fails, a custom pop-out still runs, receiving a null entity.
				if (Parent is IBangCustomPopOut popout) {
					Coroutine<int> co = popout.PopOut(ent, down);
					spawnCo.Add(co);
				}
			}
		}

		private List<Coroutine<int>> spawnCo;

		private TimeSpan bonkTime;

		private TimeSpan bonkDuration = TimeSpan.FromSeconds(0.2);

		private BangBlock bang;

		private bool down;
	}
}
