/*
 * Water enemy run by an AIGhost with three static condition delegates that decide when it chases,
 * gives up and returns. It chases only a nearby player who is in liquid, and drops the chase on
 * stealth, distance, leaving the water, death or straying from its return point. The stealthImmune
 * flag from level data sets the stealth factor handed to the AI when it is built. ChangeState
 * swaps between the calm and aggro sprites.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
	public class PufferfishPath : Entity, IGhostly, IPatroller
	{
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(PufferfishPath).GetFields(PubPrivInst)));
		}



		public const double DeaggroDistance = 8;



		public PufferfishPath(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
		public PufferfishPath(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.PufferfishSprite), data, pos)
		{
			ApplyPhysics = true;
			// Physics stays on but gravity is zero, so it moves without sinking.
			GravityScalar = 0;
		}


		public override void SetProperties(JVal json)
		{
			base.SetProperties(json);

			if (json.ContainsKey("stealthImmune"))
			{
				if (json["stealthImmune"].IsBool)
					stealthImmune = (bool)json["stealthImmune"];
			}
		}


		public override StompResult Stomped(StompEventInfo eventInfo)
		{
			// A Bootie stomp deflects; otherwise a spin jump kills it and any other jump gives
			// Hurt.
			return (eventInfo.Vehicle == VehicleType.Bootie ? StompResult.Deflect : eventInfo.JumpStyle == JumpStyle.Spin ? StompResult.Die : StompResult.Hurt).ApplyDefaultEffects(this);
		}


		TimeSpan patrolTimeOffset;
		bool stealthImmune;

		TimeSpan IPatroller.PatrolTimeOffset => patrolTimeOffset;


		public void ChangeState(AIGhost.GhostState state)
		{
			if (state == AIGhost.GhostState.Aggro)
			{
				Sprite = Assets.Get<ISprite>(AssetType.PufferAggroSprite);
				Emote(new EmoteAnim(1, 1, false, false));
			}
			else
			{
				Sprite = Assets.Get<ISprite>(AssetType.PufferfishSprite);
				Emote(new EmoteAnim(1, 1, false, false));
			}
		}


		/// <summary>
		/// A null player never triggers a chase.
		/// </summary>
		static bool AggroCondition(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness)
		{
			if (player == null)
				return false;

			return playerNear && player.InLiquid;
		}
		static bool DeaggroCondition(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness)
		{
			if (player == null)
				return true;

			// Stealth ends the chase only after more than 2.5 seconds of full stealth, and only
			// while stealthEffectiveness is above zero.
			if (player is Player p && p.FullStealthTime.TotalSeconds > 2.5 && stealthEffectiveness > 0)
				return true;

			// A leash: straying more than 6 units from the return point drops the chase even with
			// the player close by.
			if (self.AI is AIGhost ghost && (self.Position - ghost.ReturnPoint).Length() > 6)
				return true;

			// The distance test is inclusive: a player exactly 8 units away, at DeaggroDistance,
			// already ends the chase.
			return !player.InLiquid || playerDist >= DeaggroDistance || player.Dead || player.Dying;
		}
		static bool PassiveCondition(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness)
		{
			return false;
		}


		protected override BaseAI CreateAI()
		{
			// Built after SetProperties has run, so stealthImmune picks 0 here instead of 0.75.
			return new AIGhost(this, stealthImmune ? 0 : 0.75)
			{
				AggroCondition = AggroCondition,
				DeaggroCondition = DeaggroCondition,
				PassiveCondition = PassiveCondition,
				PatrolWaitTime = TimeSpan.FromSeconds(0.5),
				StayInWater = true,
			};
		}
		protected override Entity _Clone()
		{
			return new PufferfishPath(ID, data, new Vector2(X, Y));
		}


		public override bool ApplyMovementPhysics => true;
		public override int Points => 300;
	}
}
