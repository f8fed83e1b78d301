/*
 * Runs a spring's press-and-release cycle from physics ticks. Pressed registers riders, and each
 * tick SpringAlpha grows by three times the elapsed seconds. When it reaches BottomAlpha, the
 * riders still anchored to the parent are unanchored, made to jump and bounced. SpringAlpha
 * returns to 0 at 1, and the resulting height is pushed to an ISpring parent, while
 * LastSpringHeight keeps the previous tick's height.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class AISpring : BaseAI, ISpringAI
	{
		public const double BottomAlpha = 0.85;
		public const double SpringJumpScalar = 1.53;
		public bool Springing
		{
			get
			{
				if (_entities == null) return false;
				return _entities.Count > 0;
			}
		}
		public double SpringAlpha { get; protected set; }
		public double SpringHeight { get; protected set; }
		public double LastSpringHeight { get; protected set; }
		private Dictionary<Entity, double> _entities;
		private Dictionary<Entity, double> entities => _entities ?? (_entities = new Dictionary<Entity, double>());
		private List<Entity> _keyList;
		private List<Entity> keyList => _keyList ?? (_keyList = new List<Entity>());
		public AISpring(Entity parent) : base(parent) { }
		protected override IEnumerable<int> Routine() {
			LastSpringHeight = SpringHeight;
			while (true)
				yield return 1;
		}
		public override void PhysicsTick(TimeSpan elapsed) {
			LastSpringHeight = SpringHeight;
			if (_entities == null) {
				SpringAlpha = 0;
				return;
			}
			// A cycle already under way runs on until SpringAlpha wraps to 0 even after its riders
			// are gone.
			if (!Springing && SpringAlpha == 0) return;
			var dSpringAlpha = elapsed.TotalSeconds * 3;
			keyList.Clear();
			// Keys are copied first so that riders can be removed from the dictionary inside the
			// loop.
			entities.Keys.AddTo(keyList);
			for (var i = keyList.Count - 1; i >= 0; i--) {
				var match = keyList[i];
				if (match.Anchor != Parent) {
					entities.Remove(match);
					continue;
				}
				if (match.JumpInputHeld)
					entities[match] = Math.Min(1, entities[match] + dSpringAlpha);
			}
			SpringAlpha += dSpringAlpha;
			if (SpringAlpha >= BottomAlpha) {
				foreach (var rider in entities.Keys) {
					rider.Anchor = null;
					rider.DoJump();
					rider.Bounce(SpringJumpScalar);
				}
				entities.Clear();
			}
			if (SpringAlpha >= 1) {
				SpringAlpha = 0;
			}

			SpringHeight = GetSpringHeight(SpringAlpha);
			if (Parent is ISpring spring) {
				spring.SetSpringHeight(SpringHeight, SpringAlpha);
			}
		}
		public void Pressed(Entity ent) {
			if (!entities.ContainsKey(ent))
				entities[ent] = 0;
		}
		/// <summary>
		/// The two curves meet at BottomAlpha: 0.85 gives sin(0.5π)/2 = 0.5 from either branch, and
		/// 1 gives sin(π)/2 = 0, so the height peaks at release and returns to zero.
		/// </summary>
		public static double GetSpringHeight(double springAlpha) {
			if (springAlpha >= BottomAlpha)
				return Math.Sin((.5 + (springAlpha - BottomAlpha) / ((1 - BottomAlpha) * 2)) * Math.PI) / 2;
			return Math.Sin(springAlpha / 1.7 * Math.PI) / 2;
		}

	}
}
