/*
 * Drives a boss as a per-frame state machine: Routine picks the nearest player and dispatches on
 * the current state, each Init method sets a state up and runs its Do step at once, and each Do
 * step returns the next state. A nearby player triggers a front dash into a two-part melee or a
 * back dash, and both end in an arcing move to a marker entity. After enough idle time it smashes,
 * rocking the boat layers, floating up two Pango entities and raising spouts. Hit interrupts
 * attacks, and PostPhysicsTick moves the pangos and spout particles.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Easing;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class AIMusashi : BaseAI
	{
		/// <summary>
		/// Routine treats RepositionDP the same as Idle, and DoReposition reports RepositionBD for
		/// every reposition, whether it began from an attack or a dash.
		/// </summary>
		private enum State
		{
			Idle,
			BackDash,
			RepositionBD,
			FrontDash,
			DragonPunchWindUp,
			DragonPunch,
			RepositionDP,
			Smash,
			PreBuzzAttack,
		}

		/// <summary>
		/// Horizontal distance within which the nearest player makes InitKeepAway start a dash.
		/// </summary>
		public const double KeepAwayDist = 7.0;
		/// <summary>
		/// Height above the target marker that a non-attack reposition arc reaches at its midpoint
		/// before it drops.
		/// </summary>
		public const double FlyHeight = 5.0;

		/// <summary>
		/// Tracks one floating Pango: after TimeOut it sinks with gravity 0.5, and before that it
		/// floats up to TargetY and hovers there.
		/// </summary>
		private readonly struct PangoInfo
		{
			public readonly TimeSpan TimeOut;
			public readonly Pango Entity;
			public readonly double TargetY;

			public PangoInfo(TimeSpan timeOut, Pango entity, double targetY)
			{
				TimeOut = timeOut;
				Entity = entity;
				TargetY = targetY;
			}
		}

		public static readonly TimeSpan BackDashTime = TimeSpan.FromSeconds(0.35);
		public static readonly TimeSpan FrontDashTime = TimeSpan.FromSeconds(0.2);
		public static readonly TimeSpan RepositionTime = TimeSpan.FromSeconds(1);
		public static readonly TimeSpan TimeToParticles = TimeSpan.FromSeconds(1.33);
		public static readonly TimeSpan TimeToSmash = TimeSpan.FromSeconds(2);
		public static readonly TimeSpan SmashDuration = TimeSpan.FromSeconds(6);
		public static readonly TimeSpan SpoutWarnDuration = TimeSpan.FromSeconds(0.7);

		/// <summary>
		/// Candidate X positions for spawned pangos; the list is static, so the in-place shuffle in
		/// DoSmash reorders it for every instance, and each smash uses its first two entries.
		/// </summary>
		private static List<int> pangoPositions = new List<int>() { 10, 13, 17, 20 };

		private Vector2 initialPos;
		private State state;
		/// <summary>
		/// Parent Y at construction; InitKeepAway ignores a player whose Y exceeds it by more than
		/// 0.75.
		/// </summary>
		private double baseY;
		/// <summary>
		/// Read from Mirror right after Face(player), so the back dash moves opposite to the way
		/// Musashi now faces.
		/// </summary>
		private bool backdashRight;
		private TimeSpan dashElapsed;
		private Musashi musashi;
		private double defaultGrav;
		private Vector2 repositionTo;
		private Vector2 repositionFrom;
		private TimeSpan repositionElapsed;
		private bool repositionFromAttack;
		private TimeSpan idleTime;
		/// <summary>
		/// Game time at which the smash event ends; zero means none is pending. DoIdle counts no
		/// idle time before it, and Routine runs CleanUp(false) once when it passes.
		/// </summary>
		private TimeSpan boatTimeOut;
		private List<PangoInfo> pangos;
		private Random random;
		/// <summary>
		/// SpawnParticles does nothing while this list holds any entry, so ClearParticles must run
		/// first for new spouts to appear.
		/// </summary>
		private List<Particles.ParticleRef> particles;
		private TimeSpan spoutWarnTime;
		private bool initializedPangolins;

		public AIMusashi(Entity parent)
			: base(parent)
		{
			baseY = parent.Y;

			musashi = (Musashi)parent;
			defaultGrav = Parent.GravityScalar;
			initialPos = Parent.Position;

			pangos = new List<PangoInfo>();
			// Seeded from the entity's fixed hash XOR the game file hash, so the shuffle and spawn
			// randomness depend on this entity and the game file.
			random = new RNG(Parent.FixedRngHash ^ Core.GameState.GameFileHash);
			particles = new List<Particles.ParticleRef>(16);
		}

		/// <summary>
		/// Cancels particles and any melee and plays the hit emote, then picks a response by state:
		/// a dash or punch goes straight to a reposition, Idle or Smash first waits out an emote in
		/// PreBuzzAttack, and any other state keeps running.
		/// </summary>
		public void Hit()
		{
			ClearParticles();

			MeleeBase.CancelMeleeAttack(musashi);
			Parent.Emote(new EmoteAnim(16, 1.0, false, false));

			switch (state)
			{
				default:
					break;

				case State.BackDash:
				case State.FrontDash:
				case State.DragonPunchWindUp:
				case State.DragonPunch:
					state = InitRepositionFromHit();
					break;

				case State.Idle:
				case State.Smash:
					state = InitPreBuzzAttack(Parent.Map.GetNearestPlayer(Parent.X, Parent.Y) as Player);
					break;
			}
		}

		/// <summary>
		/// Returns the current state unchanged when there is no player or the player is out of
		/// range. Otherwise it front-dashes unless the player stands more than 0.2 behind: with
		/// Mirror set (facing left, as DoFrontDash then moves left) and Parent.X 10, a player at
		/// 10.5 passes 10.2 and gets a back dash, while one at 10.1 gets a front dash.
		/// </summary>
		private State InitKeepAway(Player player)
		{
			if (player == null)
				return state;

			// Not under or next to player.
			if (player.Y > baseY + 0.75)
				return state;
			if (Math.Abs(player.X - Parent.X) > KeepAwayDist)
				return state;

			var frontDash = true;
			if ((Parent.Mirror && player.X > Parent.X + 0.2) || (!Parent.Mirror && player.X < Parent.X - 0.2))
				frontDash = false;

			Parent.Emote(default);
			ClearParticles();

			if (frontDash)
			{
				dashElapsed = TimeSpan.Zero;
				Parent.Face(player);
				return DoFrontDash(player);
			}
			else
			{
				Parent.Face(player);
				// Gravity stays off through the back dash and the reposition after it;
				// DoReposition restores defaultGrav when it ends.
				Parent.GravityScalar = 0.0;
				musashi.BackDashing = true;
				backdashRight = Parent.Mirror;
				dashElapsed = TimeSpan.Zero;

				Audio.PlaySound(AssetType.SfxDash, 2.0);
				return DoBackDash(player);
			}
		}

		/// <summary>
		/// Walks forward until 0.2 s of game time has built up in dashElapsed, then starts the
		/// wind-up.
		/// </summary>
		private State DoFrontDash(Player player)
		{
			Parent.Move(Parent.Mirror ? InputDirection.Left : InputDirection.Right);

			dashElapsed += Time.GameElapsed;
			if (dashElapsed >= FrontDashTime)
				return InitDragonPunchWindUp(player);

			return State.FrontDash;
		}

		/// <summary>
		/// Starts the first melee; DoDragonPunchWindUp keeps walking forward until that attack is
		/// no longer active, then InitDragonPunch starts the second.
		/// </summary>
		private State InitDragonPunchWindUp(Player player)
		{
			Audio.PlaySound(AssetType.SfxMelee, 2.0, Player.GetRandomPitch(0.9, 1.0));

			var spike = new Rectangle(-24, 0, 48, 48);
			MeleeBase.Melee(musashi, spike, 0, MeleeAttackFlags.None, 3, 1.15);

			return DoDragonPunchWindUp(player);
		}

		private State DoDragonPunchWindUp(Player player)
		{
			Parent.Move(Parent.Mirror ? InputDirection.Left : InputDirection.Right);

			if (!musashi.MeleeAttack.Active)
				return InitDragonPunch(player);

			return State.DragonPunchWindUp;
		}

		private State InitDragonPunch(Player player)
		{
			// Gravity is zeroed so the fixed upward speed set on every step of DoDragonPunch gives
			// a steady rise.
			Parent.GravityScalar = 0.0;
			var spike = new Rectangle(-4, 0, 32, 64);
			MeleeBase.Melee(musashi, spike, 0, MeleeAttackFlags.None, 4, 0.7);
			return DoDragonPunch(player);
		}

		private State DoDragonPunch(Player player)
		{
			Parent.Move(Parent.Mirror ? InputDirection.Left : InputDirection.Right);
			Parent.SpeedY = -Entity.JumpSpeed;

			// When the rising attack ends, Mirror picks the left marker, so Musashi returns toward
			// the side it faces.
			if (!musashi.MeleeAttack.Active)
				return InitReposition(player, Parent.Mirror, true);

			return State.DragonPunch;
		}

		private State DoBackDash(Player player)
		{
			Parent.Move(backdashRight ? InputDirection.Right : InputDirection.Left);

			dashElapsed += Time.GameElapsed;
			// Stops within 1.5 units of either map edge or after 0.35 s. If both markers exist,
			// position decides the side instead of dash direction: with initialPos.X 20 and
			// markers 10 apart the threshold is 15, so X 16 heads to the left marker.
			if ((Parent.X < 1.5) || (Parent.X > Parent.Map.Width - 1.5) || (dashElapsed >= BackDashTime))
			{
				var repositionLeft = backdashRight;
				var dist = GetMarkerDistance();
				if (dist != null)
					repositionLeft = Parent.X > initialPos.X - dist.Value / 2;

				return InitReposition(player, repositionLeft, false);
			}

			return State.BackDash;
		}

		/// <summary>
		/// Uses the same threshold rule as DoBackDash, defaulting to the left marker when either
		/// marker is missing.
		/// </summary>
		private State InitRepositionFromHit()
		{
			var player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y) as Player;

			var repositionLeft = true;
			var dist = GetMarkerDistance();
			if (dist != null)
				repositionLeft = Parent.X > initialPos.X - dist.Value / 2;

			return InitReposition(player, repositionLeft, false);
		}

		/// <summary>
		/// Falls back to initialPos when the chosen marker is missing. Speeds are zeroed because
		/// DoReposition sets X and Y directly on each step.
		/// </summary>
		private State InitReposition(Player player, bool repositionLeft, bool fromAttack)
		{
			var entity = Scenes.Character.GetEntity(repositionLeft ? "RepositionLeft" : "RepositionRight", true);
			repositionTo = entity != null ? entity.Position : initialPos;
			repositionFrom = Parent.Position;
			repositionElapsed = TimeSpan.Zero;
			repositionFromAttack = fromAttack;
			musashi.BackDashing = false;
			musashi.Repositioning = true;
			Parent.SpeedY = Parent.SpeedZ = Parent.SpeedX = 0.0;
			return DoReposition(player);
		}

		private double? GetMarkerDistance()
		{
			var left = Scenes.Character.GetEntity("RepositionLeft", true);
			var right = Scenes.Character.GetEntity("RepositionRight", true);
			if (left == null || right == null)
				return null;
			return Math.Abs(right.X - left.X);
		}

		private State DoReposition(Player player)
		{
			repositionElapsed += Time.GameElapsed;

			var dist = GetMarkerDistance();
			// Scales the one-second move by the share of the marker span covered: markers 10 apart
			// and a 5-unit move give 0.5 s. Without both markers it takes 1 s.
			var duration = dist != null ? RepositionTime.Multiply(Math.Abs(repositionFrom.X - repositionTo.X) / dist.Value) : RepositionTime;

			var blockLayer = Parent.Map.GetLayer("Blocks", true);
			// Adds the Blocks layer's current vertical offset so the landing point follows that
			// layer as it moves.
			var blockY = repositionTo.Y + (blockLayer is null ? 0.0 : blockLayer.Offset.Y);

			double alpha;
			if (repositionFromAttack)
			{
				// After an attack, X moves linearly while Y falls with a quadratic ease-in
				// straight to the landing point.
				alpha = Calc.Alpha(repositionElapsed, duration);

				Parent.X = Calc.Lerp(repositionFrom.X, repositionTo.X, alpha);
				Parent.Y = Calc.Lerp(repositionFrom.Y, blockY, QuadraticEase.In.Ease(alpha));
			}
			else
			{
				alpha = Calc.Alpha(repositionElapsed, duration);
				// Remaps each half of the move to 0..1, so alpha 0.25 and 0.75 both give beta 0.5.
				// The first half climbs to FlyHeight above the target with a circular ease-out,
				// and the second drops to the landing point with a sine ease-in.
				var beta = alpha < 0.5 ? alpha / 0.5 : (alpha - 0.5) / 0.5;

				Parent.X = Calc.Lerp(repositionFrom.X, repositionTo.X, alpha);

				if (alpha < 0.5)
					Parent.Y = Calc.Lerp(repositionFrom.Y, repositionTo.Y - FlyHeight, CircleEase.Out.Ease(beta));
				else
					Parent.Y = Calc.Lerp(repositionTo.Y - FlyHeight, blockY, SineEase.In.Ease(beta));
			}

			// On arrival, gravity and the flags are restored, and Musashi faces right only when
			// more than 1 unit left of initialPos.
			if (alpha >= 1.0)
			{
				musashi.BackDashing = false;
				musashi.Repositioning = false;
				Parent.GravityScalar = defaultGrav;

				if (Parent.X < initialPos.X - 1.0)
					Parent.Face(Direction.Right);
				else
					Parent.Face(Direction.Left);

				return InitIdle(player);
			}

			return State.RepositionBD;
		}

		private State InitIdle(Player player)
		{
			idleTime = TimeSpan.Zero;
			return DoIdle(player);
		}

		/// <summary>
		/// Idle time builds only once boatTimeOut is reached, so no new smash starts while a boat
		/// event runs; after 2 s of it the smash begins. Routine calls InitKeepAway first, so a
		/// nearby player takes precedence.
		/// </summary>
		private State DoIdle(Player player)
		{
			if (Time.Game >= boatTimeOut)
			{
				idleTime += Time.GameElapsed;
				if (idleTime >= TimeToSmash)
					return InitSmash(player);
			}

			return State.Idle;
		}

		private void ResetLayerFunc(string layerName)
		{
			var layer = Parent.Map.GetLayer(layerName, true);
			if (layer is null || layer.Runtime is null)
				return;

			layer.Runtime.Reset();
		}

		/// <summary>
		/// Does nothing when the layer or its runtime is missing; otherwise the runtime is reset
		/// before the call so each call starts fresh.
		/// </summary>
		private void CallLayerFunc(string layerName, string func)
		{
			var layer = Parent.Map.GetLayer(layerName, true);
			if (layer is null || layer.Runtime is null)
				return;

			ResetLayerFunc(layerName);
			layer.Runtime.Call(layer.Script, func);
		}

		/// <summary>
		/// Spawns one looping particle for each map entity named after either spout marker,
		/// compared case-insensitively, with the down kind flipped. The last data slot flags it for
		/// tracking and slot 0 keeps its spawn Y, which PostPhysicsTick offsets by the Blocks
		/// layer.
		/// </summary>
		private void SpawnParticles(bool big)
		{
			if (particles.Count > 0)
				return;

			foreach (var entity in Parent.Map.Entities)
			{
				if (StringHelper.CaseInsensitiveComparer.Equals("Spout particle", entity.Name))
				{
					var spawned = Core.SpawnParticle(AssetType.ParticleElePrisonGate, entity.Position, false, false);
					spawned.Value.Animation = big ? AnimType.Emote1 : AnimType.Emote2;
					spawned.Value.Palette = Palette.GetPalette("spout-up");
					spawned.Value.Loop = true;

					spawned.Value.Data.WriteBool(true, spawned.Value.Data.Length - 1);

					// Save initial position.
					spawned.Value.Data.WriteDouble(spawned.Value.Position.Y, 0);

					particles.Add(spawned);
				}
				else if (StringHelper.CaseInsensitiveComparer.Equals("Spout particle (down)", entity.Name))
				{
					var spawned = Core.SpawnParticle(AssetType.ParticleElePrisonGate, entity.Position, false, false);
					spawned.Value.Animation = big ? AnimType.Emote1 : AnimType.Emote2;
					spawned.Value.Flip = spawned.Value.Mirror = true;
					spawned.Value.Palette = Palette.GetPalette("spout-down");
					spawned.Value.Loop = true;

					spawned.Value.Data.WriteBool(true, spawned.Value.Data.Length - 1);

					// Save initial position.
					spawned.Value.Data.WriteDouble(spawned.Value.Position.Y, 0);

					particles.Add(spawned);
				}
			}
		}

		private State InitSmash(Player player)
		{
			Audio.PlaySound(AssetType.SfxThrow, 2.0, 0.7);

			var spike = new Rectangle(-8, 0, 48, 53);
			MeleeBase.Melee(musashi, spike, 0, MeleeAttackFlags.None, 2, 1.0);

			// The spout layers are removed here and made active again only when the warning in
			// DoSmash ends.
			Parent.Map.RemoveActiveLayer("Spouts Up");
			Parent.Map.RemoveActiveLayer("Spouts Down");
			Parent.Map.RemoveActiveLayer("Perma Spouts");

			initializedPangolins = false;
			spoutWarnTime = TimeSpan.Zero;
			return DoSmash(player);
		}

		/// <summary>
		/// Sends the spouts back with calls opposite to those DoSmash starts. On death, the tracked
		/// pangos become temporary with normal gravity.
		/// </summary>
		public void CleanUp(bool killed)
		{
			CallLayerFunc("Spouts Up", "lower");
			CallLayerFunc("Spouts Down", "rise");

			if (killed)
			{
				foreach (var pango in pangos)
				{
					pango.Entity.IsTemporary = true;
					pango.Entity.GravityScalar = 1.0;
				}
			}

			ClearParticles();
		}

		/// <summary>
		/// Marks each live particle dead before emptying the list, which lets SpawnParticles spawn
		/// again.
		/// </summary>
		private void ClearParticles()
		{
			foreach (var particle in particles)
			{
				if (particle.Value is not null)
					particle.Value.Dead = true;
			}

			particles.Clear();
		}

		private State DoSmash(Player player)
		{
			if (!musashi.MeleeAttack.Active && !initializedPangolins)
			{
				// Setup map elements.
				initializedPangolins = true;
				Audio.PlaySound(AssetType.SfxShipCreak, 2.0, 1.0);
				Audio.PlaySound(AssetType.SfxThunk, 1.0, 0.8);
				CallLayerFunc("Blocks", "rockboat");
				CallLayerFunc("Boat Background", "rockboat");
				CallLayerFunc("Fringe", "rockboat");
				// Sets the event end 6 s ahead; Routine cleans up when it passes, and DoIdle holds
				// off the next smash until then.
				boatTimeOut = Time.Game + SmashDuration;

				// Get pango spawns.
				pangoPositions.Shuffle(random);
				var hookMarker = Scenes.Character.GetEntity("PangoFloatTarget", true);
				// Pangos hover just above the PangoFloatTarget marker, or 4.5 units inside the
				// map's height when the marker is missing.
				var hookY = hookMarker is null ? Parent.Map.Height - 4.5 : hookMarker.Y - 0.5;

				for (var i = 0; i < 2; i++)
				{
					// Spawn the pango.
					var x = pangoPositions[i % pangoPositions.Count];
					// Spawns 2 to 7 units past the map height with gravity off, so PostPhysicsTick
					// can float it up; CanBeKilled stays off until it rises past the kill plane.
					var y = Parent.Map.Height + 2 + random.NextDouble() * 5.0;
					var pango = EntityPool.Get<Pango>(JVal.Null, new Vector2(x, y));
					pango.CanBeKilled = false;
					pango.StartShelled = true;
					pango.GravityScalar = 0.0;
					Core.SpawnEntity(pango);

					// Save the float out info.
					var timeOut = boatTimeOut + TimeSpan.FromSeconds(random.NextDouble() - 1.0);

					var targetY = hookY + random.NextDouble() * 1.5;
					pangos.Add(new PangoInfo(timeOut, pango, targetY));
				}

				ClearParticles();
				SpawnParticles(true);
				musashi.Emote(new EmoteAnim(6, 1.0, false, false));
			}

			if (initializedPangolins)
			{
				// Warning time counts from the setup step; after 0.7 s the spouts activate and the
				// state returns to Idle with its timer reset.
				spoutWarnTime += Time.GameElapsed;
				if (spoutWarnTime >= SpoutWarnDuration)
				{
					// Make the layers active.
					Parent.Map.MakeActiveLayer("Spouts Up");
					Parent.Map.MakeActiveLayer("Spouts Down");
					Parent.Map.MakeActiveLayer("Perma Spouts");

					// Start them rising/falling.
					CallLayerFunc("Spouts Up", "rise");
					CallLayerFunc("Spouts Down", "lower");

					// Reset musashi's combat routine.
					idleTime = TimeSpan.Zero;
					return State.Idle;
				}
			}

			return State.Smash;
		}

		/// <summary>
		/// Restarts the hit emote from its beginning; DoPreBuzzAttack repositions once it finishes.
		/// </summary>
		private State InitPreBuzzAttack(Player player)
		{
			Parent.Emote(default);
			MeleeBase.CancelMeleeAttack(musashi);
			Parent.Emote(new EmoteAnim(16, 1.0, false, false));
			return DoPreBuzzAttack(player);
		}

		private State DoPreBuzzAttack(Player player)
		{
			if (!Parent.IsEmoting)
				return InitRepositionFromHit();

			return State.PreBuzzAttack;
		}

		/// <summary>
		/// Runs one state step per yield. The boat timeout is checked before dispatch and reset to
		/// zero, so CleanUp runs once per event. In Idle, the keep-away check comes first and
		/// DoIdle runs only if the state is still Idle afterwards.
		/// </summary>
		protected override IEnumerable<int> Routine()
		{
			for (; ; )
			{
				var player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y) as Player;

				if (boatTimeOut > TimeSpan.Zero && Time.Game >= boatTimeOut)
				{
					boatTimeOut = TimeSpan.Zero;
					CleanUp(false);
				}

				switch (state)
				{
					case State.Idle:
					case State.RepositionDP:
						state = InitKeepAway(player);
						if (state == State.Idle)
							state = DoIdle(player);
						break;

					case State.BackDash:
						state = DoBackDash(player);
						break;

					case State.RepositionBD:
						state = DoReposition(player);
						break;

					case State.FrontDash:
						state = DoFrontDash(player);
						break;

					case State.DragonPunchWindUp:
						state = DoDragonPunchWindUp(player);
						break;

					case State.DragonPunch:
						state = DoDragonPunch(player);
						break;

					case State.Smash:
						state = DoSmash(player);
						break;

					case State.PreBuzzAttack:
						state = DoPreBuzzAttack(player);
						break;
				}

				yield return 1;
			}
		}

		/// <summary>
		/// Floats the tracked pangos and keeps the spout particles following the Blocks layer's
		/// vertical offset.
		/// </summary>
		public override void PostPhysicsTick(TimeSpan elapsed)
		{
			// Handle pango float-out.
			for (var i = pangos.Count - 1; i >= 0; i--)
			{
				// The list is walked backwards so RemoveAt does not skip entries. A pango that is
				// dead, dying, carried, frozen or bouncing is released with gravity 0.55 in its
				// shell or 1.0 otherwise, and is no longer tracked.
				var info = pangos[i];
				if (info.Entity.Dead || info.Entity.Dying || info.Entity.CarriedByEntity is not null || info.Entity.IsFrozen || info.Entity.ShellState.Bouncing)
				{
					info.Entity.GravityScalar = info.Entity.ShellState.InShell ? 0.55 : 1.0;

					pangos.RemoveAt(i);
					continue;
				}

				// After TimeOut the pango sinks. Before that, a new pango with gravity 0 rises at
				// a fixed speed until its Y reaches TargetY, then gets light gravity and an upward
				// nudge on each tick its Y exceeds TargetY, so it bobs around that height.
				if (Time.Game >= info.TimeOut)
				{
					info.Entity.GravityScalar = 0.5;
				}
				else
				{
					if (info.Entity.GravityScalar == 0.0 && info.Entity.Y > info.TargetY)
					{
						// Bump upwards if buried.
						info.Entity.SpeedY = -0.015374999999999996;
					}
					else
					{
						info.Entity.GravityScalar = 0.1;
						if (info.Entity.Y > info.TargetY)
							info.Entity.SpeedY -= 0.0004804687499999999;
					}
				}

				// Killing is enabled only once the pango has risen past the kill plane, so
				// spawning beneath it does not kill it.
				if (!info.Entity.CanBeKilled && (info.Entity.Y < Parent.Map.Height + Parent.Map.KillPlaneOffset))
					info.Entity.CanBeKilled = true;
			}

			// Handle the spout particles.
			if (particles is not null)
			{
				var blockLayer = Parent.Map.GetLayer("Blocks", true);
				var blockY = blockLayer is null ? 0.0 : blockLayer.Offset.Y;

				foreach (var particle in particles)
				{
					var p = particle.Value;
					if (p is null || p.Dead)
						continue;

					// Only particles flagged in their last data slot are moved, to the saved Y
					// plus the Blocks offset.
					if (p.Data.ReadBool(p.Data.Length - 1))
						p.Position = new Vector2(p.Position.X, p.Data.ReadDouble(0) + blockY);
				}
			}
		}
	}
}
