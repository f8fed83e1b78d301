/*
 * An invisible warp without physics that sends the entering entity to a zone or back to the
 * overworld. SetProperties reads the destination and optional flags, and CanEnter checks that the
 * source stands in line with the warp. GetEnterPrompt and TryEnter want Up on an up pipe and Down
 * otherwise. Enter stops the source and builds an exit that leaves for the overworld or zones to
 * Destination with fades, playing the wrong-warp sound when wrongWarp is set. In Game mode the
 * exit runs through a PipeTransition, otherwise at once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using RalsaFen.Transitions;

namespace RalsaFen.Entities
{
	public class WellWarp : Entity, IEnterableDestination
	{
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(WellWarp).GetFields(PubPrivInst)));
		}

		public ZoneDestination Destination { get; private set; }
		private bool wrongWarp;
		private bool upPipe;
		private bool exitToOverworld;
		public WellWarp(int id, JVal data, RectangleF area, bool up) : this(id, data, PositionFromArea(area), up) { }

		public WellWarp(int id, JVal data, Vector2 pos, bool up) : base(id, Assets.Get<ISprite>(AssetType.DoorSprite), data, pos) {
			ApplyPhysics = false;
			CanBeKilled = false;
			DoNotAutoActivate = true;
			HasDropShadow = false;
			Visible = false;
			upPipe = up;
		}

		public WellWarp(int id, JVal data, Vector2 pos) : this(id, data, pos, false) { }

		public override void SetProperties(JVal json) {
			base.SetProperties(json);
			Destination = ZoneDestination.FromJson(json);
			if (json.ContainsKey(nameof(wrongWarp)) && json[nameof(wrongWarp)].IsBool)
				wrongWarp = (bool) json[nameof(wrongWarp)];
			if (json.ContainsKey("hidePrompt") && json["hidePrompt"].IsBool)
				HideEnterPrompt = true;
			if (json.ContainsKey(nameof(exitToOverworld)) && json[nameof(exitToOverworld)].IsBool)
				exitToOverworld = (bool) json[nameof(exitToOverworld)];
		}

		protected override BaseAI CreateAI() => null;

		protected override Entity _Clone() => new WellWarp(ID, data, new Vector2(X, Y), upPipe);

		public override bool ApplyMovementPhysics => false;

		public override bool IsEnemy => false;

		private bool CanEnter(Entity source) {
			if (source == null) return false;
			if (upPipe) {
				// feet.Top minus Y must lie in -0.1 to 0.25 with X within 0.75: with Y at 5, a
				// feet top of 5.2 gives 0.2 and passes.
				source.GetCollisionInfo(out _, out _, out RectangleF feet);
				var dist = feet.Top - Y;
				return Math.Abs(source.X - X) <= 0.75 && dist >= -0.1 && dist <= 0.25;
			}
			// A down pipe needs the source grounded, within 0.75 horizontally and with Y within
			// 0.1 of the warp's Y minus 1: warp Y 5 and source Y 4.05 give 0.05.
			return source.OnGround && Math.Abs(source.X - X) <= 0.75 && Math.Abs(Y - 1 - source.Y) <= 0.1;
		}

		public EnterPrompt GetEnterPrompt(Entity source) {
			if (upPipe) {
				return !CanEnter(source) ? default : (InputDirection.Up, TimeSpan.FromSeconds(0.25));
			}
			return !CanEnter(source) ? default : (InputDirection.Down, TimeSpan.Zero);
		}

		public string GetCustomEnterPrompt(Entity source) => null;

		public bool TryEnter(Entity source, InputDirection input, bool held) {
			if (upPipe) {
				return input == InputDirection.Up && CanEnter(source);
			}
			// Down-pipe entry rejects held input and needs a fresh press, while up-pipe entry
			// accepts held Up.
			if (held) return false;
			return input == InputDirection.Down && source.OnGround && CanEnter(source);
		}
		
		public bool WrongWarp => wrongWarp;

		public bool HideEnterPrompt { get; set; }

		public bool IsUpWarp => upPipe;

		public bool Enter(Entity source) {
			if (source != null) {
				source.Move(InputDirection.None);
				source.SpeedX = 0;
			}
			Action exit = () => {
				if (exitToOverworld) {
					Core.GameState.CurrentOverworld.ClearCurrent();
					Core.Container.EnterOverworld();
				}
				else {
					Core.Zone(Destination, new FadeTransition(true, 0.25) {
						NextTransition = new FadeTransition(false, 0.25),
						TransitionPauseTime = TimeSpan.FromSeconds(0.05),
						StopMusic = false,
						Sound = wrongWarp ? Assets.Get<Franca.Audio.Sound>(AssetType.SfxWrong) : null,
					});
				}
			};
			if (Core.CurrentMode is Game game) {
				game.Transition = new PipeTransition(game, source, this, exit);
			}
			else {
				exit.Invoke();
			}
			return true;
		}

		/// <summary>
		/// Yields 1, then 1 minus progress over 1.5 s of real time, then 0 for 0.5 s, and finally
		/// zones to Destination.
		/// </summary>
		private IEnumerable<double> EnterRoutine(Entity source) {
			source.Move(InputDirection.None);
			source.SpeedX = 0;
			Audio.PlaySound(AssetType.SfxDoorOpen);
			yield return 1;
			var delay = new CoDelay(TimeSpan.FromSeconds(1.5), CoDelay.DelayType.Real);
			while (!delay.Done) {
				delay.Update();
				yield return 1 - delay.Progress;
			}
			delay = new CoDelay(TimeSpan.FromSeconds(0.5), CoDelay.DelayType.Real);
			while (!delay.Done) {
				delay.Update();
				yield return 0;
			}
			Core.Zone(Destination);
		}
	}
}
