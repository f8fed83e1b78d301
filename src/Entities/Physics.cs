/*
 * Advances every entity on a map with fixed-length physics steps. The map-level Resolve adds
 * elapsed game time to an accumulator. For each whole step it runs layer scripts, then the block
 * entities (frozen entities and tile entities), then the other entities in reverse list order.
 * Each entity goes through the per-entity Resolve, which sets speeds from gravity and input, moves
 * in StepsPerMove sub-steps, and pushes the entity out of slopes, walls, floors and ceilings.
 * Every TicksPerFrame steps, entity-to-entity contact is resolved and the block entity list is
 * rebuilt. All working state is static and shared: block EntityID values are indices into
 * blockEntities, and GetCollisions hands out a single reused PhysicsCollisions object, so each
 * result must be fully consumed before the next call.
 */
using Franca;
using Franca.Easing;
using RalsaFen.Maps;
using RalsaFen.Particles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.Entities
{
	/// Contains math relating to entities.
	public static class Physics
	{
		/// <summary>
		/// Chooses between two gravity models in the per-entity Resolve. When set, reduced gravity
		/// is blended by vertical speed, and the fall cap is lowered for entities in regrab.
		/// Otherwise a fixed reduced value applies only while SpeedY is negative.
		/// </summary>
		private static bool regrabs = true;

		/// <summary>
		/// Entity physics advance at a fixed time step for determinism.
		/// </summary>
		private static TimeSpan timeStep = TimeSpan.FromTicks(41666);
		/// <summary>
		/// Counts physics steps since Reset. Entity-to-entity collisions run only when this is a
		/// multiple of TicksPerFrame, so after a Reset they run on steps 4, 8, 12 and so on.
		/// </summary>
		private static int ticks;

		/// <remarks>
		/// 1.25 * the normal maximum run speed.
		/// </remarks>
		public const double NonKiSpeedScalar = 1.25;

		/// <summary>
		/// The number of physics ticks called per rendered frame.
		/// </summary>
		public const int TicksPerFrame = 4;
		/// <summary>
		/// Divides movement over multiple small displacements.
		/// </summary>
		/// <remarks>
		/// If vertical movement is too large, entities can pass through walls.<br/>
		/// Horizontal movement does not need this -- instead, adjust <see cref="Accel"/> and <see cref="NonKiSpeedScalar"/>.
		/// </remarks>
		public const int StepsPerMove = 2;

		/// <summary>
		/// Per-frame gravity, divided by TicksPerFrame for each step: 0.0085 / 4 = 0.002125 added
		/// to SpeedY per step before scalars.
		/// </summary>
		public const double Gravity = 0.0085;

		/// <summary>
		/// Multiplies Gravity while ReducedJumpGravity or IsRegrab holds. When SpeedY is zero or
		/// positive, it is blended back toward 1.0 using FullRegrabGrav.
		/// </summary>
		public const double GravFactorWhileJumpInputHeld = 0.3076923076923077;
		/// <summary>
		/// Fall-speed cap per frame, scaled by GravityScalar and divided by TicksPerFrame: 0.2645 /
		/// 4 = 0.066125 per step at scalar 1.
		/// </summary>
		public const double MaxGrav = 0.2645;

		/// <summary>
		/// Lowers the fall cap to 95% for an airborne, non-flying entity in regrab that is not in
		/// liquid.
		/// </summary>
		public const double MaxGravFactorWhileRegrab = 0.95;
		/// <summary>
		/// Passed with SpeedY to Calc.Alpha. The result picks the point between full gravity (1.0)
		/// and the jump-held factor.
		/// </summary>
		public const double FullRegrabGrav = 0.034;
		/// <summary>
		/// Base horizontal acceleration per frame, divided by TicksPerFrame when applied. It also
		/// serves as the base of ground friction and as the minimum speed at which a reversal sets
		/// Skidding.
		/// </summary>
		public const double Accel = 0.0008;

		/// <summary>
		/// Top horizontal speed per frame before run scalars. GetMaxAccel divides it by
		/// TicksPerFrame, giving 0.115625 / 4 ≈ 0.0289 per step at scalar 1.
		/// </summary>
		public const double MaxAccel = 0.115625;

		/// <summary>
		/// Extra gap left below a ceiling when an entity is pushed down out of it, so the entity
		/// ends slightly clear of the block rather than exactly on its edge.
		/// </summary>
		public const double CollisionSolverTolerance = 0.00390625;
		/// <summary>
		/// Offset given to GetLiquidEnv to sample half a tile above the body centre. While liquid
		/// is still found there, upward speed in liquid is capped.
		/// </summary>
		public const double JumpOutOfWaterOffset = -0.5;
		/// <summary>
		/// Pixel margins for damaging tiles in ResolveEntityCollisions. Damaging tiles on blocking
		/// layers are grown by 2 on three sides, and by 8 on the fourth when the player is crouched
		/// or has a sprite under 2 tall. Damaging tiles elsewhere are shrunk by 3 on every side.
		/// </summary>
		public const int DamagingBlockInflatePixels = 2;
		public const int DamagingBlockInflateBottomPixels = 8;
		public const int DamagingBlockDeflatePixels = 3;

		/// <remarks>
		/// Entities can slide up or down slopes with this or greater gradient.
		/// </remarks>
		public const double MinSlopeGradient = 0.125;

		public const double MaxSlopeGradient = 2.0;
		/// <summary>
		/// Scales the butt-slide push. A slope of gradient 1 adds 0.5 × GetMaxAccel(player, 0.1) ≈
		/// 0.00145 to SpeedX per step.
		/// </summary>
		public const double ButtSlideSpeedScalar = 0.1;

		/// <summary>
		/// Rebuilt from the active layers with Blocks set at the start of each map-level Resolve,
		/// and handed to every GetCollisions call.
		/// </summary>
		private static List<MapLayer> blockingLayers = new List<MapLayer>();
		/// <summary>
		/// The order of this list defines block EntityID values. Rebuilding it in SetBlockEntities
		/// renumbers them, so IDs must not be kept across a rebuild.
		/// </summary>
		private static List<Entity> blockEntities = new List<Entity>();
		/// <summary>
		/// Per-entity record of where each push left the entity. Index 1 is pushed left of a block
		/// or off the right map edge, 3 is pushed right or off the left edge, 2 is set onto a floor
		/// or slope, and 4 is pushed below a ceiling. Opposite pairs both set mean the entity was
		/// squeezed within one step.
		/// </summary>
		private static Vector2?[] collisionPushResults = new Vector2?[5];
		/// <summary>
		/// Block entities the current entity overlapped while collision with them was disabled,
		/// plus crushers disabled during squish handling. Passed to UpdateDisabledBlockEntities at
		/// the end of the per-entity Resolve.
		/// </summary>
		private static HashSet<Entity> collidedWithBlockEntities = new HashSet<Entity>();
		/// <summary>
		/// Anchors the current entity touched. Each one receives AnchorTouched after every sub-step
		/// pass.
		/// </summary>
		private static HashSet<IAnchor> anchors = new HashSet<IAnchor>();
		/// <summary>
		/// For each anchor that pushed the current entity, whether it moved toward the entity
		/// horizontally or vertically. Read when deciding between passing through, reverting and
		/// dying.
		/// </summary>
		private static Dictionary<IAnchor, CrushInfo> crushers = new Dictionary<IAnchor, CrushInfo>();
		/// <summary>
		/// Copied from map.Parent at the start of each map-level Resolve. Read by GetCollisions and
		/// by the Z-axis handling in the per-entity Resolve.
		/// </summary>
		private static bool topdown;
		/// <summary>
		/// Set to true once per map-level Resolve and passed by reference to Entity.BonkFromBelow,
		/// so its value carries across all entities and steps of that call.
		/// </summary>
		private static bool playSoundForBonkFromBelow;
		/// <summary>
		/// The single instance that GetCollisions reconfigures and returns on every call.
		/// </summary>
		private static PhysicsCollisions collisions = new PhysicsCollisions();

		/// <summary>
		/// The interval at which entity physics are updated.
		/// </summary>
		public static TimeSpan TimeStep => timeStep;

		/// <summary>
		/// Maps skid speed, as a fraction of top ki speed, to a braking percentage with a steep
		/// ease-out curve.
		/// </summary>
		private static PowerEase decelerationEase = new PowerEase(8, EaseMode.EaseOut);

		/// <summary>
		/// Resets the tick counter, which is used for solving horizontal collisions in alternating cycles.
		/// </summary>
		public static void Reset() => ticks = 0;

		/// <summary>
		/// Entities that match this were already stepped in the block loop and are skipped by the
		/// ordinary entity loop. A tile entity that is inactive or invisible is not added to
		/// blockEntities, so it is stepped by neither loop.
		/// </summary>
		private static bool IsBlockEntity(Entity ent) => ent.IsFrozen || ent is TileEntity;

		/// <summary>
		/// Rebuilds blockEntities from the map. Frozen entities that TryUnfreeze cannot unfreeze
		/// are added, as are activated, visible tile entities.
		/// </summary>
		private static void SetBlockEntities(MapInstance map)
		{
			blockEntities.Clear();

			foreach (var ent in map.Entities)
			{
				// TryUnfreeze runs only for frozen entities, because of the short-circuit, and it
				// runs on every rebuild.
				if (ent.IsFrozen && !ent.TryUnfreeze())
					blockEntities.Add(ent);
				else if (ent.Activated && ent is TileEntity && ent.Visible)
					blockEntities.Add(ent);
			}
		}

		/// <summary>
		/// True when the next Resolve with this elapsed time will run at least one step. An
		/// accumulator of 2 ms plus 3 ms elapsed reaches the 41666-tick step (about 4.17 ms).
		/// </summary>
		public static bool WillHavePhysicsTick(TimeSpan accumulator, TimeSpan elapsed) => accumulator + elapsed >= timeStep;

		/// <summary>
		/// Initializes fields with necessary values.
		/// </summary>
		/// <remarks>
		/// If this method is called, <see cref="Resolve(MapInstance, ref TimeSpan, ref BonkSound)"/> should never be called on the same frame, or vice versa.
		/// </remarks>
		public static void Init(MapInstance map)
		{
			// The accumulator is a fresh zero and elapsed is zero, so the step loop never runs.
			// Init only performs the per-call setup: blocking layers, WasOnGround, player LastPos
			// and the block entity list.
			var accumulator = TimeSpan.Zero;
			var bonkSound = BonkSound.None;
			Resolve(map, ref accumulator, ref bonkSound, TimeSpan.Zero);
		}

		/// <summary>
		/// Calculates entity physics.
		/// </summary>
		public static void Resolve(MapInstance map, ref TimeSpan accumulator, ref BonkSound bonkSound) => Resolve(map, ref accumulator, ref bonkSound, Time.GameElapsed);

		/// <summary>
		/// Per-call work runs first, once: accumulate time, collect blocking layers, save ground
		/// and position state, build block entities. Then each whole step runs. For example, 10 ms
		/// of elapsed time with an empty accumulator runs two steps and leaves about 1.67 ms for
		/// the next call.
		/// </summary>
		private static void Resolve(MapInstance map, ref TimeSpan accumulator, ref BonkSound bonkSound, TimeSpan elapsed)
		{
			var ents = map.Entities;
			topdown = map.Parent.Topdown;

			// Time
			accumulator += elapsed;

			// Set blocking layers
			blockingLayers.Clear();

			foreach (var layer in map.ActiveLayers)
			{
				if (layer.Blocks)
					blockingLayers.Add(layer);
			}

			// Store previous inputs and states, update player level
			foreach (var ent in ents)
			{
				// Saved once per call, not per step, so WasOnGround compares against the state
				// from before the whole frame.
				if (ent.Activated)
					ent.WasOnGround = ent.OnGround;

				// The pre-frame position feeds the stomp test in ResolveEntityCollisions. It
				// counts as a stomp if the player was above the target's top at frame start.
				if (ent is Player p)
					p.LastPos = p.Pos3D;
			}

			// What are block entities?
			SetBlockEntities(map);

			// Physics processing
			playSoundForBonkFromBelow = true;

			// Subtracting before running the step leaves only the remainder behind, so a large
			// elapsed runs several steps in a row in one call.
			while (accumulator >= timeStep)
			{
				accumulator -= timeStep;

				// Map scripts should run first, so they can overwrite AIs
				foreach (var layer in map.ActiveLayers)
				{
					if (layer.Runtime != null && layer.Script != null)
					{
						layer.Runtime.Run(layer.Script, timeStep);
					}
				}

				// Tile Entities
				foreach (var ent in blockEntities)
				{
					// Block entities move before ordinary entities in each step. The entities
					// resolved afterwards therefore collide with block positions from the same
					// step.
					if (ent.Activated)
					{
						Resolve(ent, map, ref bonkSound);

						// Post-physics entity AI
						if (!ent.Dying && !ent.Dead)
						{
							ent.OnPostPhysicsTick(timeStep);

							// AI post-physics ticks here need the current mode to be a Game. They
							// also need DoNotTickAI to be clear or the AI to set AlwaysTickAI, and
							// they skip frozen entities.
							bool alwaysTick = ent.AI != null && ent.AI.AlwaysTickAI;

							if (ent.AI != null && Core.CurrentMode is Game g && (!g.DoNotTickAI || alwaysTick))
							{
								if (!ent.IsFrozen)
									ent.AI.PostPhysicsTick(timeStep);
							}
						}
					}
				}

				// Entities
				for (int i = ents.Count - 1; i >= 0; i--)
				{
					// Walking backward keeps the remaining lower indices valid if the current
					// entity is removed from the list during its tick. Ordinary entities get
					// PostPhysicsTick whenever they have an AI and are not dying, dead or frozen.
					var ent = ents[i];

					// Block entities were already resolved above this step, so they are excluded
					// here.
					if (ent.Activated && !IsBlockEntity(ent))
					{
						Resolve(ent, map, ref bonkSound);

						// Post-physics entity AI
						if (ent.AI != null && !ent.Dying && !ent.Dead && !ent.IsFrozen)
						{
							ent.AI.PostPhysicsTick(timeStep);
						}
					}
				}

				// The counter is shared across calls, so the collision cadence continues from the
				// previous frame rather than restarting.
				ticks++;

				// Check for entity collisions
				// Only doing this every fixed physics loop cycle for better performance
				if (ticks % TicksPerFrame == 0)
				{
					ResolveEntityCollisions(map);
					// After this rebuild, any block EntityID read earlier in the step refers to
					// the old numbering.
					SetBlockEntities(map); // because the result frozen can change
				}
			}
		}

		/// <summary>
		/// Each activated, visible, unfrozen entity acts on the others in one of three roles. A
		/// non-enemy player touches, stomps, melees, gets grabbed and takes tile damage. An active
		/// projectile hits hostile targets. Anything else may act as a shell, a melee attacker or
		/// an enemy that bumps other enemies. Every pair is compared in both directions across the
		/// outer loop.
		/// </summary>
		private static void ResolveEntityCollisions(MapInstance map)
		{
			for (int i = 0; i < map.Entities.Count; i++)
			{
				var ent = map.Entities[i];

				if (!ent.IsFrozen && ent.Activated && ent.Visible)
				{
					// Immunity is refreshed before any hit tests, so IsImmuneTo below sees the
					// current list.
					ent.UpdateImmunityList();

					var player = ent as Player;
					var shell = ent as IShellEntity;
					var proj = ent as IProjectile;

					// An IProjectile that is not currently a projectile falls through to the
					// generic branch.
					if (proj != null && !proj.IsProjectile)
						proj = null;

					var melee = ent as IMeleeAttacker;

					// Only an active attack gets a hurtbox. Otherwise meleeHitbox stays Empty and
					// cannot intersect anything.
					if (melee != null && !melee.MeleeAttack.Active)
						melee = null;

					var meleeHitbox = Rectangle.Empty;

					if (melee != null)
						meleeHitbox = melee.MeleeAttack.TranslateHurtbox(ent.Position);

					// Player touch check
					if ((player != null && !player.IsEnemy))
					{
						if (player.Dead || player.Dying)
							continue;

						// A dead or dying player skips both the entity checks and the map tile
						// checks below.
						var playerHitbox = ent.GetHitbox();

						// Lenient hitbox for Stomping
						bool assistantHitbox = !player.OnGround && !player.InLiquid;

						for (int entCmp = 0; entCmp < map.Entities.Count; entCmp++)
						{
							var cmp = map.Entities[entCmp];

							if (cmp == ent) continue;

							if (!cmp.Activated) continue;

							if (!cmp.Visible) continue;

							if (cmp.Dying) continue;

							if (cmp.Dead) continue;

							if (cmp.CarriedByEntity == ent) continue;

							if (cmp.IsFrozen) continue;

							var thisGrabber = cmp as IGrabber;

							var cmpRect = cmp.GetHitbox();

							var stompHitbox = cmpRect;

							// Stomps are lenient while the player is airborne and out of liquid:
							// the target's box is widened horizontally by 6 before the overlap
							// test.
							if (assistantHitbox)
								stompHitbox = stompHitbox.Inflate(Calc.Round(6.0), 0);

							// Only the first matching case fires for each pair: melee hit, then
							// grab, then touch or stomp. An enemy killed by the melee is not also
							// touched.
							if (player.MeleeAttack.Active && meleeHitbox.Intersects(cmpRect) && Entity.IsHostileTo(player, cmp) && cmp.CanBeKilled)
							{
								MeleeBase.ApplyDefaultMeleeAttack(player, cmp);
							}
							else if (playerHitbox.Intersects(cmpRect) && thisGrabber != null && !player.IsSuper && !player.Dead && !player.Dying && !player.Invulnerable)
							{
								if (thisGrabber.CanGrab)
									player.GrabbedBy(thisGrabber);
							}
							else if (playerHitbox.Intersects(stompHitbox) && cmp.CanBeStomped)
							{
								// An extended stomp is one where only the widened box overlaps,
								// not the real hitbox.
								bool isExtendedStomp = !playerHitbox.Intersects(cmpRect);
								// Converts to tile units: the player's feet minus half a tile, and
								// the target's pixel top divided by 16. For example, a Top of 160
								// gives 10.0, and a player at Y 10.4 gives 9.9, which is at or
								// above 10.0, so the stomp is full.
								double entBottom = player.Y - 1f / 2;
								double entTop = cmpRect.Top / 16.0;

								bool fullStompable = assistantHitbox && (player.LastPos.Y <= entTop || entBottom <= entTop);

								player.Touch(cmp, fullStompable, isExtendedStomp);
							}
						}

						// Map edge tiles
						player.GetCollisionInfo(out var area, out _, out _);

						// Growing the tile volume by one reaches adjacent damaging tiles that the
						// enlarged pixel rectangles below may overlap.
						area = area.Inflate(1);

						var blocks = Map.GetBlocksInVolume(map, area, map.ActiveLayers);

						while (blocks.MoveNext())
						{
							var block = blocks.Current;

							// Block EntityID resolves against the current blockEntities numbering.
							var tile = GetTileInfo(map, block.TileID, block.EntityID);

							// Spikes
							if (tile.Damaging || tile.InstantDeath)
							{
								var rect = block.Rect;
								// Converts the block from tile units to pixels, flooring each edge
								// so it can be compared with the integer player hitbox.
								var rectPx = Rectangle.FromLTRB(
									Calc.Floor(rect.Left * Core.TileSize),
									Calc.Floor(rect.Top * Core.TileSize),
									Calc.Floor(rect.Right * Core.TileSize),
									Calc.Floor(rect.Bottom * Core.TileSize)
								);

								// Conveyor belts are blocks, but with a shorter damaging area.
								if (block.Layer != null && block.Layer.Blocks)
								{
									// A crouched player, or a sprite under 2 tall, uses the
									// 8-pixel margin for the fourth Inflate argument. Otherwise
									// all four margins are 2.
									int spriteHeight = (player.Sprite == null ? 1 : player.Sprite.SizeY);
									int bottomInflate = (player.IsCrouched || spriteHeight < 2) ? DamagingBlockInflateBottomPixels : DamagingBlockInflatePixels;

									rectPx = rectPx.Inflate(DamagingBlockInflatePixels, DamagingBlockInflatePixels, DamagingBlockInflatePixels, bottomInflate);
								}
								else
									rectPx = rectPx.Deflate(DamagingBlockDeflatePixels);

								if (playerHitbox.Intersects(rectPx))
								{
									// Instant-death tiles take priority over the generic damage
									// source when a tile has both flags.
									player.Touch(tile.InstantDeath ? TileInfo.InstantDeathDamage : TileInfo.GenericTileDamage, assistantHitbox, false);
								}
							}
							else if (tile.Lava)
							{
								// Lava, like water, should only apply once you're close to its surface.
								var blockSurface = block.Rect.Deflate(0, MinSlopeGradient, 0, 0);

								// Lava only hurts near its surface. The player point must be
								// inside the block with its top edge lowered by MinSlopeGradient,
								// or half a tile above the point must be inside the block.
								if (!blockSurface.Contains(player.X, player.Y) && !block.Rect.Contains(player.X, player.Y - 0.5))
								{
									continue;
								}

								player.Touch(TileInfo.LavaDamage, assistantHitbox, false);
							}
						}
					}
					else if (proj != null)
					{
						// A projectile hits hostile, activated, visible, living, killable
						// non-projectiles that are not immune. It skips frozen targets and targets
						// carried by a player.
						var projHitbox = ent.GetHitbox();

						for (int j = 0; j < map.Entities.Count; j++)
						{
							var cmp = map.Entities[j];

							if (cmp == ent) continue;

							if (!Entity.IsHostileTo(ent, cmp)) continue;

							if (!cmp.Activated) continue;

							if (!cmp.Visible) continue;

							if (!cmp.Dying && !cmp.Dead && cmp.CanBeKilled && !(cmp is IProjectile))
							{
								if (cmp.CarriedByEntity != null && cmp.CarriedByEntity is Player) continue; // Enemies carrying things

								if (cmp.IsFrozen) continue;

								var cmpRect = cmp.GetHitbox();

								if (projHitbox.Intersects(cmpRect))
								{
									if (!cmp.IsImmuneTo(ent))
									{
										proj.Hit(cmp);
									}
								}
							}
						}
					}
					else
					{
						// A shell acts only while in its shell and either bouncing or carried. The
						// continue at the end means such a shell never reaches the melee or
						// enemy-bump checks.
						if (shell != null && shell.ShellState.InShell && (shell.ShellState.Bouncing || shell.ShellState.Parent.CarriedByEntity != null))
						{
							var shellHitbox = ent.GetHitbox();

							for (int j = 0; j < map.Entities.Count; j++)
							{
								var cmp = map.Entities[j];

								if (cmp == ent) continue;

								if (!cmp.IsEnemy) continue;

								if (!cmp.Activated) continue;

								if (!cmp.Visible) continue;

								if (cmp.Dying) continue;

								if (cmp.Dead) continue;

								if (cmp.CarryingEntity == ent) continue;

								if (cmp.IsFrozen) continue;

								var cmpRect = cmp.GetHitbox();

								if (shellHitbox.Intersects(cmpRect))
								{
									var cmpShell = cmp as IShellEntity;
									// Two bouncing shells that meet both die, whichever one is
									// resolved first.
									if (cmpShell != null && cmpShell.ShellState.InShell && cmpShell.ShellState.Bouncing)
									{
										// both die if hit each other while bouncing
										ent.Die();
										cmp.Die();
									}
									else if (cmp.CanBeKilled)
									{
										// A carried shell always hits. A bouncing shell hits only
										// what is ahead of it: a mirrored shell at X 6 hits a
										// target at X 5, and an unmirrored one hits targets at or
										// to the right of its X.
										if (ent.CarriedByEntity != null || (shell.ShellState.Bouncing &&
												((ent.Mirror && ent.X >= cmp.X) ||
												 (!ent.Mirror && ent.X <= cmp.X))))
										{
											// mark as thrown kills too
											if (ent.CarriedByEntity != null)
												shell.ShellState.Die(true);

											cmp.OnTakeProjectileDamage(ent).ApplyDefaultEffects(cmp, ent, false);
										}
									}
								}
							}
							// Skips the melee and enemy-bump sections for shells in this state.
							continue;
						}

						var entHitbox = ent.GetHitbox();

						var aiMeander = ent.AI as AIMeander;
						var aiWander = ent.AI as AIWander;

						if (melee != null)
						{
							for (int j = 0; j < map.Entities.Count; j++)
							{
								var cmp = map.Entities[j];

								if (cmp == ent) continue;

								if (!Entity.IsHostileTo(ent, cmp)) continue;

								if (!cmp.Activated) continue;

								if (!cmp.Visible) continue;

								if (cmp.Dying) continue;

								if (cmp.Dead) continue;

								if (cmp.IsFrozen) continue;

								var cmpRect = cmp.GetHitbox();

								if (melee.MeleeAttack.Active && meleeHitbox.Intersects(cmpRect) && cmp.CanBeKilled)
								{
									MeleeBase.ApplyDefaultMeleeAttack(melee, cmp);
								}
							}
						}

						// Enemy-to-enemy contact between physics-driven enemies only triggers
						// turnarounds and wander notifications, not damage. Each overlapping pair
						// is seen once with each side as ent, so OnTouchEnt can run twice per pair
						// per collision pass.
						if (ent.ApplyPhysics && ent.IsEnemy)
						{
							for (int j = 0; j < map.Entities.Count; j++)
							{
								var cmp = map.Entities[j];

								if (cmp == ent) continue;

								if (!cmp.IsEnemy) continue;

								if (!cmp.Activated) continue;

								if (!cmp.Visible) continue;

								if (cmp.Dying) continue;

								if (cmp.Dead) continue;

								if (!cmp.ApplyPhysics) continue;

								if (cmp.IsFrozen) continue;

								var cmpRect = cmp.GetHitbox();

								if (entHitbox.Intersects(cmpRect))
								{
									if (aiMeander != null && aiMeander.FlipOnTouch)
									{
										// A meander AI flips only when facing the other entity. A
										// mirrored entity at X 5 touching one at X 4 flips. The
										// equal-X case is treated differently for ent and for cmp.
										if ((ent.Mirror && ent.X >= cmp.X) || (!ent.Mirror && ent.X < cmp.X))
											aiMeander.Flip = true;
									}

									if (aiWander != null)
										aiWander.OnTouchEnt(cmp);

									var cmpMeander = cmp.AI as AIMeander;
									if (cmpMeander != null && cmpMeander.FlipOnTouch)
									{
										if ((cmp.Mirror && cmp.X > ent.X) || (!cmp.Mirror && cmp.X <= ent.X))
											cmpMeander.Flip = true;
									}

									var cmpWander = cmp.AI as AIWander;
									if (cmpWander != null)
										cmpWander.OnTouchEnt(ent);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the entity's own run scalar, so the result depends on the entity's current running
		/// state.
		/// </summary>
		public static double GetMaxAccel(Entity ent) => GetMaxAccel(ent, ent.GetRunScalar());
		public static double GetMaxAccel(Entity ent, double scalar) => MaxAccel * scalar / TicksPerFrame;

		/// <summary>
		/// Updates one speed axis by reference. It is used for horizontal speed, for swimming
		/// vertical speed and for topdown Z. With input it accelerates, skids when reversing, and
		/// clamps to the axis maximum. Without input, or when above the maximum on the ground,
		/// ground friction brings the speed toward zero. A dying entity has the axis zeroed.
		/// </summary>
		private static void SetMoveSpeed(Entity ent, PhysicsProps physics, Player? player, double scalar, int moveDir, bool onGround, bool canSkid, ref double speed)
		{
			if (!ent.Dying)
			{
				bool applyFriction = true;

				if (moveDir != 0)
				{
					applyFriction = false;

					double thisAccel = Accel * physics.Horizontal;

					// skidding
					bool skidding = Math.Sign(moveDir) != Math.Sign(speed);

					if (skidding)
					{
						if (onGround)
						{
							double kiMaxAccelOfLevel1 = GetMaxAccel(ent, player is null ? Player.DefaultKiSpeedRunScalar : player.KiSpeedRunScalar);
							// Braking grows with speed. At eased percent 0 the accel is multiplied
							// by 1.25 / 0.75 ≈ 1.67. At percent 1 it is multiplied by 1.25 /
							// 0.0145 ≈ 86. Physics.Friction scales the result.
							double decelPercent = decelerationEase.Ease(Math.Abs(speed) * (1.0 / (kiMaxAccelOfLevel1)));
							double speedPercent = Calc.Lerp(0.75, 0.0145, decelPercent) / NonKiSpeedScalar;

							thisAccel *= (1.0 / speedPercent);
							thisAccel *= physics.Friction;
						}
						else
						{
							// Reversing in the air is a flat 3.75 times the base acceleration,
							// with no easing.
							thisAccel *= 3.75;
						}

						if (Math.Abs(speed) > Accel && canSkid)
							ent.Skidding = true;
					}
					else
					{
						thisAccel *= scalar;
					}

					if (onGround)
					{
						double max = GetMaxAccel(ent, scalar) * physics.MaxX;

						// On the ground, a speed already above the maximum, for example from a
						// slope or anchor, decays through friction instead of being snapped down
						// by the clamp.
						if (Math.Abs(speed) > max && !skidding)
						{
							applyFriction = true;
						}
						else
						{
							speed = Calc.Clamp(speed + moveDir * thisAccel / TicksPerFrame, -max, max);
						}
					}
					else
					{
						// In the air the clamp always applies, so any speed above the maximum is
						// cut to it as soon as input is held.
						double max = GetMaxAccel(ent, scalar) * physics.MaxX;
						speed = Calc.Clamp(speed + moveDir * thisAccel / TicksPerFrame, -max, max);
					}
				}

				// Friction exists only on the ground. Releasing input in the air keeps the current
				// speed.
				if (applyFriction)
				{
					if (onGround)
					{
						double aboveMax = GetMaxAccel(ent, 1.3);
						double max = GetMaxAccel(ent, 1.0);

						double mod;
						double speedVal = Math.Abs(speed);

						// Friction is weaker above the run maximum. At a speed below it, with
						// Horizontal and Friction at 1, speed drops by 0.0008 × 1.1 / 4 = 0.00022
						// per step.
						if (speedVal > aboveMax)
						{
							mod = 0.75;
						}
						else if (speedVal > max)
						{
							mod = 0.85;
						}
						else
						{
							mod = 1.1;
						}

						mod *= physics.Horizontal;
						mod *= physics.Friction;

						// The Max and Min stop friction at zero, so it never reverses the
						// direction of motion.
						if (speed > 0)
						{
							speed = Calc.Max(0, speed - Accel * mod / TicksPerFrame);
						}
						else if (speed < 0)
						{
							speed = Calc.Min(0, speed + Accel * mod / TicksPerFrame);
						}
					}
				}
			}
			else
			{
				speed = 0;
			}
		}

		/// <summary>
		/// Records whether an anchor moved toward the entity along each axis while pushing it.
		/// Either flag makes it count as crushing.
		/// </summary>
		private struct CrushInfo
		{
			public CrushInfo(bool horizontal, bool vertical)
			{
				Horizontal = horizontal;
				Vertical = vertical;
			}

			public bool Horizontal;
			public bool Vertical;
			public bool IsCrushing => Horizontal || Vertical;
		}

		/// <summary>
		/// Flags from several hits by the same anchor within one entity resolve are OR-merged.
		/// Calling this with both false registers the anchor without marking it as crushing.
		/// </summary>
		private static void AddCrusher(IAnchor anchor, bool horizontal, bool vertical)
		{
			if (crushers.TryGetValue(anchor, out var info))
			{
				crushers[anchor] = new CrushInfo(info.Horizontal | horizontal, info.Vertical | vertical);
			}
			else
			{
				crushers[anchor] = new CrushInfo(horizontal, vertical);
			}
		}

		/// <summary>
		/// Tiles flagged as entities read their info from blockEntities by index. A tile-entity
		/// platform gives PlatformTile, anything else or an out-of-range index gives StandardTile,
		/// and ordinary tiles come from the map.
		/// </summary>
		public static TileInfo GetTileInfo(MapInstance map, TileID tileID, int entityID)
		{
			if (tileID == TileID.EntityID)
			{
				if (entityID < 0 || entityID >= blockEntities.Count)
					return MapInstance.StandardTile;

				var ent = blockEntities[entityID];

				if (ent is null)
					return MapInstance.StandardTile;

				if (ent is TileEntity te && te.IsPlatform)
					return MapInstance.PlatformTile;
				else
					return MapInstance.StandardTile;
			}
			else
				return map.GetTile(tileID);
		}

		/// <summary>
		/// Runs one physics step for one entity. It ticks the entity and AI, builds speeds, clears
		/// per-entity scratch state, moves in sub-step passes with slope, wall, floor and ceiling
		/// resolution, and then handles squeezing between opposite pushes.
		/// </summary>
		public static void Resolve(Entity ent, MapInstance map, ref BonkSound bonkSound)
		{
			if (ent.Dead) return;

			if (!ent.Dying && !ent.Dead)
			{
				// These ticks come before the early returns, so carried, physics-disabled and
				// frozen entities still receive OnPhysicsTick. Frozen ones skip only the AI tick.
				ent.OnPhysicsTick(timeStep);

				bool alwaysTick = ent.AI != null && ent.AI.AlwaysTickAI;

				if (ent.AI != null && Core.CurrentMode is Game g && (!g.DoNotTickAI || alwaysTick))
				{
					if (!ent.IsFrozen)
						ent.AI.PhysicsTick(timeStep);
				}
			}

			if (ent.CarriedByEntity != null)
				return;

			// Some entities apply physics only when dying
			if (ent.Dying)
			{
				if (!ent.ApplyDeathPhysics)
					return;
			}
			else if (!ent.ApplyPhysics)
				return;

			if (ent.IsFrozen)
				return;

			// Index of this entity in blockEntities, or -1 if it is not a block. Used to ignore
			// the entity's own block during collision.
			var entIndex = blockEntities.IndexOf(ent);
			var wasInLiquid = ent.InLiquid;

			// Liquid is sampled at the body centre each step. This value is overwritten below if
			// water walking applies.
			ent.LiquidEnvironment = GetLiquidEnv(ent, 0);

			var waterWalkPos = PointF.Zero;

			if (ent is Yuzu yuzu)
			{
				yuzu.IsWaterWalking = false;

				if (yuzu.CanWaterWalk)
				{
					// Water walking needs liquid just below the feet and none half a tile up. It
					// then clears the liquid environment and passes the liquid tile position on to
					// later GetCollisions calls.
					var liquidChkPos = new PointF(yuzu.X, yuzu.Y + 0.05);
					var standChkPos = new PointF(yuzu.X, yuzu.Y - 0.50);

					if ((LiquidType)GetLiquidEnv(yuzu, map, liquidChkPos, out var liquidTilePos) != LiquidType.None && (LiquidType)GetLiquidEnv(yuzu, map, standChkPos) == LiquidType.None)
					{
						ent.LiquidEnvironment = new LiquidInfo(); // invalidate the liquid layer
						waterWalkPos = liquidTilePos;
						yuzu.IsWaterWalking = true;
					}
				}
			}

			// Physics
			var player = ent as Player;
			var groundInfo = new GroundInfo();

			var speedX = ent.SpeedX;
			var speedY = ent.SpeedY;
			var speedZ = ent.SpeedZ;

			// Swimming with advanced physics drives vertical speed from up/down input. Riding a
			// Cloud uses the same input handling, but keeps land physics properties and skips the
			// out-of-water clamp.
			bool speedTopdown = player != null && ent.InLiquid && player.AdvanceSwimPhysics;
			bool topdownInput = speedTopdown;

			if (player != null && player.Vehicle is Cloud)
				topdownInput = true;

			double runScalar = ent.GetRunScalar();
			double runScalarTopdown = ent.GetRunScalar(true);

			double accelVal = ent.AccelerationScalar;

			// Slip physics halves horizontal acceleration (0.125 × 4 = 0.5).
			double slip = ent.SlipPhysics ? (MinSlopeGradient * 4) : 1.0;
			// Water values, by field: Horizontal 0.25 × acceleration, Vertical 0.05, MaxX 0.55,
			// MaxY 0.5125, Friction 1, GravUp 2, GravDown 1. Gravity in water is therefore 5% of
			// normal, doubled while rising.
			PhysicsProps physics = ((ent.InLiquid && !speedTopdown) && !ent.Flying)
				? new PhysicsProps(0.25 * accelVal, 0.05, 0.55, 0.5125, 1.0, 2.0, 1.0) // water
				: new PhysicsProps(slip * accelVal, 1.0, 1.0, 1.0, ent.Friction, 1.0, 1.0);

			if (ent.Anchor is ISpring)
				physics = new PhysicsProps(MinSlopeGradient * accelVal, 1.0, MinSlopeGradient, 1.0, 100.0, 1.0, 1.0);

			// With MaxY 0 the fall cap becomes 0. Any downward speed is cut to zero, while an
			// existing upward speed is kept.
			if (player != null && player.WallSticking)
				physics = new PhysicsProps(0, 0, 0, 0, 0, 1.0, 1.0); // freeze the player

			ent.Skidding = false;

			double maxGrav = ent.GravityScalar * MaxGrav;

			if (regrabs && !ent.InLiquid && !ent.OnGround && !ent.Flying && ent.IsRegrab)
				maxGrav *= MaxGravFactorWhileRegrab;

			int moveDir = ent.MoveDir;
			int upDownDir = ent.UpDownDir;

			var timeSlowFactor = 1.0;
			// An enemy player with an AI can be slowed. A TimeSlow of 0.25 scales the stored
			// speeds by 0.75, and values outside 0 to 1 are clamped.
			if (player != null && player.IsEnemy && player.AI != null)
				timeSlowFactor = (Calc.Clamp(1.0 - player.TimeSlow, 0, 1));

			if (player != null && player.OnGround)
			{
				// Temporarily clearing IsCrouched yields the standing boxes. The flag is restored
				// at once so only this test sees the change.
				bool lastCrouched = ent.IsCrouched;
				ent.IsCrouched = false;
				ent.GetCollisionInfo(out var volumeStand, out var colHStand, out var colVStand);
				ent.IsCrouched = lastCrouched;

				bool standingBlocked = false;

				if (ent.Sprite != null && ent.Sprite.SizeY > 1)
				{
					// The vertical box is narrowed to the midpoint between the horizontal and
					// vertical boxes' sides before testing whether standing is blocked.
					colVStand = RectangleF.FromLTRB((colVStand.Left + colHStand.Left) / 2, colVStand.Top, (colVStand.Right + colHStand.Right) / 2, colVStand.Bottom);
					standingBlocked = HasCollisions(ent, volumeStand, RectangleF.Empty, colVStand);
				}

				// Crouching only slows movement to a quarter when the standing box is blocked;
				// otherwise input is zeroed.
				if (player.IsCrouched || player.WasForceCrouched)
				{
					if (!standingBlocked)
					{
						moveDir = 0;
						upDownDir = 0;
					}
					else
					{
						runScalar *= 0.25;
						runScalarTopdown *= 0.25;
					}
				}
			}

			if (player != null)
			{
				var kiri = player as Kiri;

				if (kiri != null)
				{
					if (kiri.OnGround)
						if (kiri.IsGroundSlide)
							physics = new PhysicsProps(physics.Horizontal, physics.Vertical, physics.MaxX, physics.MaxY, physics.Friction * 0.67, physics.GravUp, physics.GravDown); // slip = reduced friction
				}
			}

			/// Buttsliding
			if (player != null)
			{
				double slideSpeed = 0.0;
				// Slope height difference across the tile, capped at 2. A crouch starts a slide
				// only when the gradient is at least 0.125 and the crouch was not forced.
				var gradient = Math.Min(2, Math.Abs(player.LastSlope.Right - player.LastSlope.Left));

				bool canSlide = (player.ButtSliding || (player.IsCrouched && !player.WasForceCrouched && (player.LastSlope.IsSlope && gradient >= MinSlopeGradient)));
				bool canSlideSlope = (player.OnGround && !player.InLiquid && !player.Flying && player.LastSlope.IsSlope);

				if (player.CanButtSlide && canSlideSlope && canSlide)
				{
					// A slope rising to the right pushes left, so the sign is flipped. Gradient 1
					// rising right gives -0.5 × 0.00289 ≈ -0.00145 added to SpeedX.
					var halfGradient = gradient / 2;

					if (player.LastSlope.UpDirection == SlopeDir.Right)
						halfGradient = -halfGradient;

					slideSpeed = halfGradient * GetMaxAccel(player, ButtSlideSpeedScalar);
				}

				speedX += slideSpeed;

				/// Calculate maximum gradient for which you can butt slide
				double buttSlideStopSpeed = (Physics.MinSlopeGradient * GetMaxAccel(player, Physics.ButtSlideSpeedScalar));

				if (player.CanButtSlide && player.OnGround && !player.InLiquid && !player.Flying)
				{
					// Once started, sliding stays on while grounded, dry and not flying, even
					// where the slide push is zero, until the stop test below clears it.
					player.ButtSliding = player.ButtSliding || slideSpeed != 0.0;
				}
				else
				{
					player.ButtSliding = false;
				}

				// stop if slow enough and on a flat surface
				if (Math.Abs(speedX) < buttSlideStopSpeed && (!canSlideSlope && player.OnGround))
				{
					player.ButtSliding = false;
				}
			}

			// Entities without movement physics skip acceleration and real gravity, and use the
			// simple floating motion below instead.
			bool phys = ent.ApplyMovementPhysics;

			if (phys)
			{
				double grav;

				if (regrabs)
				{
					bool reduceGrav = ent.ReducedJumpGravity || ent.IsRegrab;

					double gravFactorWhileJumpInput = GravFactorWhileJumpInputHeld;

					// the closer to jump start the player's gravity is, the closer gravity is to normal
					if (speedY >= 0.0)
					{
						// The blend runs from 1.0 at percent 0 to 0.3077 at percent 1. Rising
						// entities (negative SpeedY) keep the full reduced factor.
						double percent = Calc.Alpha(speedY, FullRegrabGrav, true);
						gravFactorWhileJumpInput = Calc.Lerp(1.0, gravFactorWhileJumpInput, percent);
					}

					// Example per step: normal gravity is 0.0085 / 4 = 0.002125, and reduced
					// gravity while rising is about 0.000654.
					grav = (reduceGrav ? (Gravity * gravFactorWhileJumpInput) : Gravity);
					grav /= TicksPerFrame;
				}
				else
				{
					grav = ((ent.ReducedJumpGravity && ent.SpeedY < 0) ? 0.0026153846153846158 : Gravity) / TicksPerFrame;
				}

				// gravity
				grav *= ent.GravityScalar * physics.Vertical;

				if (speedY < 0.0)
					grav *= physics.GravUp;
				else
					grav *= physics.GravDown;

				bool runMult = true;

				double speedScalar = ent.SpeedScalar;

				// Horizontal input is treated as grounded for topdown-style input. Vertical input
				// replaces gravity for this step while off the ground or while pressing up
				// (negative upDownDir).
				if (topdownInput)
				{
					SetMoveSpeed(ent, physics, player, runScalar * speedScalar, moveDir, true, true, ref speedX);
					if (!ent.OnGround || upDownDir < 0)
					{
						SetMoveSpeed(ent, physics, player, runScalar, upDownDir, true, true, ref speedY);
						runMult = false;
					}
				}
				else
					SetMoveSpeed(ent, physics, player, runScalar * speedScalar, moveDir, ent.OnGround || ent.InLiquid, true, ref speedX);

				if (runMult && ent.GravityScalar != 0.0)
				{
					// Fall cap per step: 0.2645 / 4 × MaxY. That is 0.066 on land and about 0.034
					// with the water MaxY.
					speedY = Math.Min(maxGrav / TicksPerFrame * physics.MaxY, speedY + grav);

					// While liquid is still half a tile above the centre, upward speed is limited
					// to 0.67 of the fall cap.
					if (ent.InLiquid && (LiquidType)GetLiquidEnv(ent, JumpOutOfWaterOffset) != LiquidType.None)
						speedY = Math.Max(-maxGrav * 0.67 / TicksPerFrame * physics.MaxY, speedY);
				}

				// Special case: topdown
				if (topdown)
					SetMoveSpeed(ent, physics, player, runScalarTopdown, upDownDir, ent.OnGround, false, ref speedZ);
			}
			else
			{
				if (!ent.PreserveSpeed)
				{
					// Generic entity floating
					double grav = 0.00425 * 0.5 * ent.GravityScalar;

					speedY = Math.Min(maxGrav / TicksPerFrame, speedY + grav);
					speedX = moveDir * MaxAccel * (2.0 / 3.0) / TicksPerFrame;

					if (topdown)
						speedZ = upDownDir * MaxAccel * (2.0 / 3.0) / TicksPerFrame;
				}
			}

			// Drag/float on water surface
			if (ent.InLiquid && !wasInLiquid)
			{
				speedY *= 0.05; // Adjust downwards momentum

				// Make a splash
				if (player is not null && player.IsPlayer && player.OutOfWaterFrames >= 24)
					player.DoSplashEffects(ent.LiquidEnvironment);
			}

			// OutOfWaterFrames advances once per physics step. With TicksPerFrame at 4, the
			// 24-step splash threshold is six rendered frames out of water.
			if (player is not null)
			{
				if (player.InLiquid)
					player.OutOfWaterFrames = 0;
				else
					player.OutOfWaterFrames += 1;
			}

			// Out of water
			if (speedTopdown && speedY < 0 && !ent.Jumping && (LiquidType)GetLiquidEnv(ent, speedY) == LiquidType.None)
			{
				// Cancels upward swimming speed when the next position, offset by SpeedY, would
				// hold no liquid and the entity is not jumping.
				speedY = 0;
			}

			// Dying entities without movement physics keep their current X and Z speeds. Y speed
			// is always written.
			if (!ent.Dying || phys)
				ent.SpeedX = speedX * timeSlowFactor;

			if (!ent.Dying || phys)
				ent.SpeedZ = speedZ * timeSlowFactor;

			ent.SpeedY = speedY * timeSlowFactor;

			// The anchor is dropped whenever the entity is airborne or flying. Landing on an
			// anchored surface in the passes below sets it again.
			if (!ent.OnGround || ent.Flying)
				ent.Anchor = null;

			// The pre-move position is kept so the squish handling at the end can revert to it.
			var posOld = ent.Position;
			bool applyCrush = false;

			collidedWithBlockEntities.Clear();
			anchors.Clear();
			crushers.Clear();

			Array.Clear(collisionPushResults, 0, collisionPushResults.Length);

			bool canFlyingBonk = false;

			if (player != null)
			{
				// Releasing up disables the flying bonk. Holding up keeps whatever value was
				// already stored.
				if (player.UpInput == InputType.None)
				{
					player.CanFlyingBonk = false;
				}

				canFlyingBonk = player.CanFlyingBonk;
			}

			// Allow player to stop crouching without moving forward
			if (player != null && !topdown && !ent.IsCrouched && ent.CanCrouch && !ent.Dying && ent.CanCollide)
			{
				// The forced crouch is re-evaluated every step. It only stays on if the probes
				// below find blocks both above and below.
				player.WasForceCrouched = false;

				if (ent.Sprite != null && ent.Sprite.SizeY > 1)
				{
					ent.GetCollisionInfo(out var volume, out var boxH, out var boxV);
					volume = volume.Inflate(0, 1);

					double botPos = ent.Y - MinSlopeGradient;
					// Two thin strips centred between the boxes. With Y 5.0, colLeft spans 3.875
					// to 4.0, the bottom of the row above the feet. colRight spans 5.0 to 5.125,
					// the top of the row below. Because of the else-if, one block can set only one
					// of the two flags.
					var colLeft = RectangleF.FromLTRB((boxH.Left + boxV.Left) / 2, Math.Floor(botPos - 1) + .875, (boxH.Right + boxV.Right) / 2, Math.Floor(botPos - 1) + 1);
					var colRight = RectangleF.FromLTRB(colLeft.Left, Math.Floor(botPos + 1), colLeft.Right, Math.Floor(botPos + 1) + MinSlopeGradient);

					bool collideLeft = false;
					bool collideRight = false;

					// For each real block in the area that's relevant to us
					foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), (float)ent.Z))
					{
						var tile = GetTileInfo(map, block.TileID, block.EntityID);
						var slopeTile = tile.Slope;

						if (!slopeTile.IsSlope && entIndex != block.EntityID && !IsDisabledBlockEntity(block.EntityID, ent))
						{
							var tileH = block.Rect;

							if (colLeft.Intersects(tileH))
							{
								collideLeft = true;
							}
							else if (colRight.Intersects(tileH))
							{
								collideRight = true;
							}

							if (collideRight && collideLeft)
								break;
						}
					}

					if (collideRight && collideLeft)
					{
						// Can't stand up, so keep crouching and force sliding
						ent.IsCrouched = true;

						// A forced crouch limits speed in either direction to GetMaxAccel(ent,
						// 0.5) ≈ 0.0145 per step.
						if (ent.SpeedX < 0)
							ent.SpeedX = Math.Max(-GetMaxAccel(ent, 0.5), ent.SpeedX);
						else
							ent.SpeedX = Math.Min(GetMaxAccel(ent, 0.5), ent.SpeedX);

						player.WasForceCrouched = true;
					}
				}
			}

			// Each pass moves by 1/StepsPerMove of the speed and then resolves collisions.
			// groundInfo and anchors carry across passes, so anchors found in the first pass
			// receive AnchorTouched in every later pass too.
			for (int pass = 0; pass < StepsPerMove; pass++)
			{
				double? highestSlopeY = null;
				if (topdown)
				{
					// In topdown maps Z and Y move together, keeping their difference fixed. Only
					// SpeedZ drives this movement.
					double moveVert = (ent.SpeedZ * ent.SpeedScalar) / StepsPerMove;

					var zOld = ent.Z;
					ent.Z += moveVert;
					ent.Y += moveVert;

					// Height is read at the row the entity occupied before the move.
					var checkHeight = map.GetHeight(Calc.Floor(ent.X), Calc.Floor(zOld));

					if (!ent.Dying && ent.CanCollide)
					{
						ent.GetCollisionInfo(out var volume, out var boxH, out var boxV);
						bool snappedToGround = false;

						// The two scans test Z offset by -0.125 and then +0.125. The second runs
						// only if the first did not snap.
						var ptRBot = boxV.Top - 0.13125f;

						float entZ = (float)ent.Z - 0.125f;

						// Colide parallax backdrops for platforming
						foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), entZ, false, 0, 0, checkHeight))
						{
							if (entIndex == block.EntityID)
								continue;

							var blockH = block.Rect;

							if (ent.X >= blockH.Left && ent.X <= blockH.Right && ptRBot < blockH.Bottom && ptRBot + boxV.Height > blockH.Top)
							{
								if (IsDisabledBlockEntity(block.EntityID, ent))
								{
									if (block.EntityID >= 0 && block.EntityID < blockEntities.Count)
										collidedWithBlockEntities.Add(blockEntities[block.EntityID]);
								}
								else
								{
									// Fell into ground
									snappedToGround = true;

									// Snaps to 0.125 on the near side of the row rounded from the
									// old Z, and moves Y by the same amount. zOld 3.4 with entZ at
									// least 3 gives a goal of 2.875.
									var nearestRow = Calc.Round(zOld);
									double goal;

									if (nearestRow <= entZ) goal = nearestRow - 0.125;
									else goal = nearestRow + 0.125;

									double amt = goal - ent.Z;

									ent.Z = goal;
									ent.Y += amt;

									// Update hitboxes after movement
									ent.GetCollisionInfo(out volume, out boxH, out boxV, out _, out _);

									// The first scan zeroes SpeedZ only when moving toward smaller
									// Z. The second scan below zeroes it only when moving toward
									// larger Z.
									if (moveVert >= 0)
										break;
									else
									{
										ent.SpeedZ = 0;
										break;
									}
								}
							}
						}

						if (!snappedToGround)
						{
							var ptLTop = boxV.Top + 0.11875f;

							float entZValue = (float)ent.Z + 0.125f;

							// Check the other way
							foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), entZValue, false, 0, 0, checkHeight))
							{
								if (entIndex == block.EntityID)
									continue;

								var blockH = block.Rect;

								if (ent.X >= blockH.Left && ent.X <= blockH.Right && ptLTop < blockH.Bottom && ptLTop + boxV.Height > blockH.Top)
								{
									if (IsDisabledBlockEntity(block.EntityID, ent))
									{
										if (block.EntityID >= 0 && block.EntityID < blockEntities.Count)
											collidedWithBlockEntities.Add(blockEntities[block.EntityID]);
									}
									else
									{
										// Buried into ground
										var nearestRow = Calc.Round(zOld);
										double goal;

										if (nearestRow <= entZValue) goal = nearestRow - 0.125;
										else goal = nearestRow + 0.125;

										var amt = goal - ent.Z;

										ent.Z = goal;
										ent.Y += amt;

										// Update hitboxes after movement
										ent.GetCollisionInfo(out volume, out boxH, out boxV, out _, out _);

										if (moveVert <= 0)
											break;
										else
										{
											ent.SpeedZ = 0;
											break;
										}
									}
								}
							}
						}
					}
				}

				// SpeedScalar applies to X movement only. Vertical movement uses SpeedY as stored.
				ent.X += (ent.SpeedX * ent.SpeedScalar) / StepsPerMove;
				ent.Y += ent.SpeedY / StepsPerMove;

				if (ent.Anchor != null && ent.CanCollide)
				{
					// Anchor motion is split across passes. Downward or zero anchor motion gets an
					// extra 1/32 tile, pressing the entity into the surface so the vertical pass
					// finds it and grounds it again.
					var anchorDelta = ent.Anchor.AnchorMovement / StepsPerMove;
					ent.X += anchorDelta.X;

					double anchorY = anchorDelta.Y;

					if (anchorY >= 0)
						anchorY += 0.03125;

					ent.Y += anchorY;

					// Registers a block-entity anchor with no crush flags, so squish handling can
					// disable or inspect it.
					if (ent.Anchor is Entity anchorEnt && blockEntities.IndexOf(anchorEnt) >= 0)
						AddCrusher(ent.Anchor, false, false);
				}

				// Saved anchor momentum carries the entity while airborne. It is zeroed on landing
				// and on wall or map-edge pushes.
				if (!ent.OnGround)
				{
					// air control
					ent.X += ent.JumpAnchorXSpeed / StepsPerMove;
				}

				if (!ent.Dying && ent.CanCollide)
				{
					// Get new collider after movement
					ent.GetCollisionInfo(out var volume, out var boxH, out var boxV, out var boxVTop, out var boxVBottom);

					// While falling or level, non-slope block entities under the bottom box that
					// are anchors are collected so they receive AnchorTouched.
					if (player != null && ent.SpeedY >= 0)
					{
						// For each real block in the area that's relevant to us
						foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), (float)ent.Z, false, (float)waterWalkPos.X, (float)waterWalkPos.Y))
						{
							if (boxVBottom.Intersects(block.Rect))
							{
								var tile = GetTileInfo(map, block.TileID, block.EntityID);
								var slopeTile = tile.Slope;

								if (!slopeTile.IsSlope && entIndex != block.EntityID)
								{
									// Tile that recieves block velocity
									var anchor = GetBlockEntity(block.EntityID) as IAnchor;

									if (anchor != null)
										anchors.Add(anchor);
								}
							}
						}

						// Refresh truncated physics rect for re-use
						ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom);
					}

					if (player != null)
					{
						// Cleared every pass and set again only when a slope snap happens in this
						// pass.
						player.LastSlope = new SlopeInfo();
					}

					// Collision and Snapping
					var slopeVolume = new Rectangle(volume.Left, volume.Top, volume.Width, volume.Height + 1);
					{
						// The probe reaches below the feet by 0.125 plus an amount that grows with
						// horizontal speed, so fast movement downhill still finds the surface.
						// Flying entities probe only their bottom box.
						var slopeProbe = !ent.Flying ? RectangleF.FromLTRB((boxH.Left + boxVBottom.Left) / 2, boxH.Top, (boxH.Right + boxVBottom.Right) / 2, boxVBottom.Bottom + MinSlopeGradient + Math.Abs(ent.SpeedX) * 1.1 * SlopeInfo.MaxGradient * 2) : boxVBottom;

						// Slope snapping uses only tile layers, not block entities.
						foreach (var block in GetCollisions(map, slopeVolume, ent, ent.IsPlayer(), (float)ent.Z, true))
						{
							var tile = GetTileInfo(map, block.TileID, block.EntityID);
							var slopeTile = tile.Slope;
							double xInTile = ent.X - block.X;

							// Snapping requires the entity's X inside the slope tile and no upward
							// speed.
							if (slopeTile.IsSlope && xInTile >= 0 && xInTile <= 1 && (ent.SpeedY >= 0))
							{
								// Surface height at this X, capped at 1. With Left 0, Right 1,
								// xInTile 0.25 and block.Y 7, the surface is 0.25 and topY is
								// 7.75.
								double surface = Calc.Lerp(slopeTile.Left, slopeTile.Right, xInTile);

								if (!(surface < 0))
								{
									surface = Math.Min(1, surface);
									double topY = block.Y + 1f - surface;
									// Among overlapping slope tiles, only a higher surface
									// (smaller Y) replaces the one already chosen.
									bool check = !highestSlopeY.HasValue || highestSlopeY.Value > topY;

									if (slopeProbe.Contains(ent.X, topY) && check)
									{
										// touching a slope, so put me on this
										if (ent.AI != null)
											ent.AI.OnIntersectSlope(topY);

										highestSlopeY = topY;
										ent.SpeedY = 0f;
										ent.Y = topY;
										collisionPushResults[2] = ent.Position;
										ent.JumpAnchorXSpeed = 0f; // lose saved anchor velocity

										ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom); // refresh

										// After the snap the probe shrinks to the bottom box, so
										// later slope tiles must touch the snapped position.
										slopeProbe = RectangleF.FromLTRB(boxVBottom.Left, boxH.Top, boxVBottom.Right, boxVBottom.Bottom);

										groundInfo.OnGround = true;
										groundInfo.Slippery = tile.Slippery;

										// A layer anchor rising (negative Y) under the entity
										// counts as crushing vertically.
										if (block.Layer != null && block.Layer.Anchor != null)
											AddCrusher(block.Layer.Anchor, false, block.Layer.Anchor.AnchorMovement.Y < 0);

										if (block.Layer != null && !ent.Flying)
										{
											ent.Anchor = block.Layer.Anchor;

											if (ent.Anchor != null)
												anchors.Add(ent.Anchor);
										}

										if (player != null)
										{
											player.LastSlope = slopeTile;
										}
									}
								}
							}
						}

						// The AI hears about the final chosen slope height once per pass.
						if (highestSlopeY.HasValue)
						{
							if (ent.AI != null)
								ent.AI.OnCollideSlope(highestSlopeY.GetValueOrDefault());
						}

						ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom);

						// Wall sliding
						int wallStickAllowed = 0;
						// Negative, meaning upward. A wall slide may start once rising slower than
						// 20% of jump speed, or while falling.
						var wallSlideMaxSpeed = (-Entity.JumpSpeed * ent.JumpScalar) * 0.2;

						if (ent.CanWallSlide && !ent.OnGround && (player != null || ent.WallSliding) && ent.SpeedY > wallSlideMaxSpeed)
						{
							// Tests from the middle of the horizontal box down to the bottom of
							// the vertical box.
							var rectRes = RectangleF.FromLTRB(boxH.Left, boxH.Center.Y, boxH.Right, boxV.Bottom);

							/// Find wall
							foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), (float)ent.Z))
							{
								var tile = GetTileInfo(map, block.TileID, block.EntityID);
								var slopeTile = tile.Slope;

								if (!slopeTile.IsSlope && !tile.IsPlatform && entIndex != block.EntityID)
								{
									var tileH = block.Rect;

									if (rectRes.Intersects(tileH))
									{
										// A wall on the right needs Right input for a player, or
										// an existing wall slide for others, and gives +1. A wall
										// on the left gives -1.
										if (ent.X <= tileH.Left + tileH.Width / 2f)
										{
											if (player != null)
											{
												if (InputDirectionExtensions.Right(player.Movement))
													wallStickAllowed = 1;
											}
											else
											{
												if (ent.WallSliding)
													wallStickAllowed = 1;
											}
										}
										else
										{
											if (player != null)
											{
												if (InputDirectionExtensions.Left(player.Movement))
													wallStickAllowed = -1;
											}
											else
											{
												if (ent.WallSliding)
													wallStickAllowed = -1;
											}
										}
									}
								}
							}
						}

						// Horizontal objects
						foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), (float)ent.Z))
						{
							var tile = GetTileInfo(map, block.TileID, block.EntityID);
							var slopeTile = tile.Slope;

							// Horizontal push-out ignores slopes, platforms and the entity's own
							// block. Disabled block entities are only recorded.
							if (!slopeTile.IsSlope && !tile.IsPlatform && entIndex != block.EntityID)
							{
								var blockRect = block.Rect;

								if (boxH.Intersects(blockRect))
								{
									if (IsDisabledBlockEntity(block.EntityID, ent))
									{
										if (block.EntityID >= 0 && block.EntityID < blockEntities.Count)
											collidedWithBlockEntities.Add(blockEntities[block.EntityID]);
									}
									else
									{
										if (ent.AI != null)
											ent.AI.OnIntersectH(blockRect);

										if (player != null)
										{
											// A spike facing left hurts when moving right or
											// stopped, and a spike facing right hurts when moving
											// left or stopped. Spike contact, and breaking a
											// block, cancel any wall stick.
											if (tile.Spikes.IsSpike && !player.SpikeImmune)
											{
												// Touching spikes
												if (tile.Spikes.Direction.HasFlag(SpikeDirection.Left) && ent.SpeedX >= 0)
												{
													player.Touch(SpikeInfo.GetDamageSource(tile.Spikes), false, false);
													wallStickAllowed = 0;
												}
												else if (tile.Spikes.Direction.HasFlag(SpikeDirection.Right) && ent.SpeedX <= 0)
												{
													player.Touch(SpikeInfo.GetDamageSource(tile.Spikes), false, false);
													wallStickAllowed = 0;
												}
											}
										}

										// Generic case - OnBreak needs to trigger soon and throw its parent
										if (tile.Breakable && ent.CanBreakBlocksHorizontally)
										{
											// Break tiles on critical WALL speed
											bonkSound = BreakBlock(ent, map, bonkSound, block, tile, player != null && player.IsPlayer);

											// Breaking is checked before crushing, so a breakable
											// tile is never pushed against. Hitstop applies only
											// for a real player.
											wallStickAllowed = 0;
										}
										else
										{
											IAnchor thisCrusher = null;

											if (block.Layer != null && block.Layer.Anchor != null)
												thisCrusher = block.Layer.Anchor;

											var blockEntity = GetBlockEntity(block.EntityID);
											var blockAnchor = blockEntity as IAnchor;

											if (blockAnchor != null)
												thisCrusher = blockAnchor;

											double anchorVelocity = 0;

											if (thisCrusher != null)
												anchorVelocity = thisCrusher.AnchorMovement.Y;

											bool squash = false;

											// Only a vertically moving crusher can squash. When
											// squash is set, the horizontal push is skipped and
											// the vertical pass handles the contact.
											if (anchorVelocity != 0)
											{
												bool hitTop = boxVTop.Intersects(blockRect) && !tile.IsPlatform;
												bool hitSide = boxVBottom.Intersects(blockRect) && (ent.SpeedY >= 0 || anchorVelocity < 0);
												bool hitBot = hitTop && (ent.SpeedY <= 0 || anchorVelocity > 0);

												// When both overlaps happen against a crusher, a
												// downward-moving crusher keeps the head contact and
												// an upward one keeps the feet contact.
												if (hitSide && hitBot)
												{
													if (thisCrusher != null && thisCrusher.Crusher)
													{
														if (anchorVelocity > 0)
															hitSide = false;
														else if (anchorVelocity < 0)
															hitBot = false;
														else
															hitBot = false;
													}
													else
													{
														hitBot = true;
													}
												}

												squash = thisCrusher.Crusher && ((hitBot && anchorVelocity > 0) || (hitSide && anchorVelocity < 0));
											}

											// The side is chosen by which half of the block the
											// entity centre is in. The entity is then placed half
											// its box width outside.
											if (!squash)
											{
												// H movement
												// Determine which side of the object we're hitting
												if (ent.X > blockRect.Left + blockRect.Width / 2f)
												{
													// Right
													ent.X = blockRect.Right + boxH.Width / 2;
													collisionPushResults[3] = ent.Position;

													ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom); // refresh

													// Counts as crushing horizontally only when the
													// anchor is moving toward the entity, here
													// rightward.
													if (blockAnchor != null)
														AddCrusher(blockAnchor, blockAnchor.AnchorMovement.X > 0, false);

													if (block.Layer != null && block.Layer.Anchor != null)
														AddCrusher(block.Layer.Anchor, block.Layer.Anchor.AnchorMovement.X > 0, false);

													bool autoAnchorVel = false;

													// A player's OnCollideH can return true to keep the
													// speed. Otherwise speed into the wall and saved
													// anchor momentum are zeroed.
													if (player != null)
														autoAnchorVel = player.OnCollideH(blockRect, Direction.Left);

													if (ent.SpeedX < 0 && !autoAnchorVel)
													{
														ent.SpeedX = 0f;
														ent.JumpAnchorXSpeed = 0f;
													}

													if (ent.AI != null)
														ent.AI.OnCollideH(blockRect);
												}
												else
												{
													// Left
													ent.X = blockRect.Left - boxH.Width / 2;
													collisionPushResults[1] = ent.Position;

													ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom); // refresh

													if (blockAnchor != null)
														AddCrusher(blockAnchor, blockAnchor.AnchorMovement.X < 0, false);

													if (block.Layer != null && block.Layer.Anchor != null)
														AddCrusher(block.Layer.Anchor, block.Layer.Anchor.AnchorMovement.X < 0, false);

													bool autoAnchorVel = false;

													if (player != null)
														autoAnchorVel = player.OnCollideH(blockRect, Direction.Right);

													if (ent.SpeedX > 0 && !autoAnchorVel)
													{
														ent.SpeedX = 0f;
														ent.JumpAnchorXSpeed = 0f;
													}

													if (ent.AI != null)
														ent.AI.OnCollideH(blockRect);
												}
											}
										}
									}
								}
							}
						}

						// Wall sliding
						if (wallStickAllowed != 0 && !ent.InLiquid && ent.TryWallSlide(wallStickAllowed))
						{
							// Wall-slide fall speed is based on the terminal speed, MaxGrav ×
							// GravityScalar / 4, with one fifth of it passed as the delta. A NaN
							// result makes the entity fall at the full terminal speed instead.
							double speed = MaxGrav * ent.GravityScalar / TicksPerFrame;
							var delta = speed / 5;

							if (!double.IsNaN(ent.GetWallSlideSpeed(delta, speed)))
							{
								ent.SpeedY = (speedY = ent.GetWallSlideSpeed(delta, speed));
								ent.WallSlideDirection = wallStickAllowed;
							}
							else
							{
								ent.SpeedY = speedY = speed;
							}
						}

						// Vertical objects
						ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom); // refresh boxVTop

						// After a slope snap, the boxes reach 1/32 further down and the volume one
						// more row, so flat blocks at the slope's foot still register as floor.
						if (highestSlopeY.HasValue)
						{
							boxV = RectangleF.FromLTRB(boxV.Left, boxV.Top, boxV.Right, boxV.Bottom + 0.03125);
							boxVBottom = RectangleF.FromLTRB(boxVBottom.Left, boxVBottom.Top, boxVBottom.Right, boxVBottom.Bottom + 0.03125);
							volume = Rectangle.FromLTRB(volume.Left, volume.Top, volume.Right, volume.Bottom + 1);
						}

						// Set when a spin jump breaks a floor tile. It turns the landing into a
						// bounce after the scan.
						bool breakJumpPowerup = false;

						foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), (float)ent.Z, false, (float)waterWalkPos.X, (float)waterWalkPos.Y))
						{
							var tile = GetTileInfo(map, block.TileID, block.EntityID);
							var slopeTile = tile.Slope;

							if (!slopeTile.IsSlope && entIndex != block.EntityID)
							{
								var tileH = block.Rect;

								if (boxV.Intersects(tileH))
								{
									if (IsDisabledBlockEntity(block.EntityID, ent))
									{
										if (block.EntityID >= 0 && block.EntityID < blockEntities.Count)
											collidedWithBlockEntities.Add(blockEntities[block.EntityID]);
									}
									else
									{
										if (ent.AI != null)
											ent.AI.OnIntersectV(tileH);

										if (player != null)
										{
											if (tile.Spikes.IsSpike && !player.SpikeImmune)
											{
												// A spike facing up hurts when falling or still. A
												// spike facing down hurts when rising or still.
												if (tile.Spikes.Direction.HasFlag(SpikeDirection.Up) && ent.SpeedY >= 0)
												{
													player.Touch(SpikeInfo.GetDamageSource(tile.Spikes), false, false);
												}
												else if (tile.Spikes.Direction.HasFlag(SpikeDirection.Down) && ent.SpeedY <= 0)
												{
													player.Touch(SpikeInfo.GetDamageSource(tile.Spikes), false, false);
												}
											}
										}

										IAnchor thisCrusher = null;

										if (block.Layer != null && block.Layer.Anchor != null)
											thisCrusher = block.Layer.Anchor;

										var blockEntity = GetBlockEntity(block.EntityID);
										var tileEntity = blockEntity as TileEntity;
										var blockAnchor = blockEntity as IAnchor;

										if (blockAnchor != null)
											thisCrusher = blockAnchor;

										double anchorVelocity = 0;

										if (thisCrusher != null)
											anchorVelocity = thisCrusher.AnchorMovement.Y;

										// hitTop means the head box overlaps a non-platform.
										// hitBot pushes the entity below the block, when rising or
										// when the block descends. hitSide lands the entity on
										// top, when falling or when the block rises.
										bool hitTop = boxVTop.Intersects(tileH) && !tile.IsPlatform;
										bool hitSide = boxVBottom.Intersects(tileH) && (ent.SpeedY >= 0 || anchorVelocity < 0);
										bool hitBot = hitTop && (ent.SpeedY <= 0 || anchorVelocity > 0);

										// When both apply against a non-crusher, the head contact
										// wins. Against a crusher, a downward-moving crusher
										// pushes the entity below it, and otherwise the entity
										// lands.
										if (hitSide && hitBot)
										{
											if (thisCrusher != null  && thisCrusher.Crusher)
											{
												if (anchorVelocity > 0)
													hitSide = false;
												else if (anchorVelocity < 0)
													hitBot = false;
												else
													hitBot = false;
											}
											else
											{
												hitBot = true;
											}
										}

										if (hitBot)
										{
											// Bottom of the head - upward motion
											double lastSpeed = ent.SpeedY;
											// A block descending onto the entity passes on its
											// downward speed, and upward speed is never kept. The
											// entity sits one box height plus the tolerance below
											// the block.
											ent.SpeedY = Math.Max(0, anchorVelocity);
											ent.Y = tileH.Bottom + boxV.Height + CollisionSolverTolerance;
											collisionPushResults[4] = ent.Position;

											ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom); // refresh

											if (blockAnchor != null)
												AddCrusher(blockAnchor, false, blockAnchor.AnchorMovement.Y > 0);

											if (block.Layer != null && block.Layer.Anchor != null)
												AddCrusher(block.Layer.Anchor, false, block.Layer.Anchor.AnchorMovement.Y > 0);

											// Only upward motion bonks. Airborne flying requires
											// the flying bonk. Advanced swimming requires Swimming
											// or the flying bonk, and it clears Swimming.
											bool canBonk = lastSpeed < 0;

											if (canBonk && player != null && !player.OnGround)
											{
												if (player.Flying)
												{
													canBonk = canFlyingBonk;
												}
												else if (player.InLiquid)
												{
													if (player.AdvanceSwimPhysics)
													{
														canBonk = player.Swimming || canFlyingBonk;
														player.Swimming = false;
													}
													else
														canBonk = true;
												}
												else
												{
													canBonk = true;
												}
											}

											if (player != null && canBonk)
											{
												// Breakable tiles break for players that can break
												// blocks. A tile entity accepting the bonk is broken
												// if that killed it, or bonked from below otherwise.
												// Anything else gives the default sound.
												if (tile.Breakable && player.CanBreakBlocks)
												{
													bonkSound = BreakBlock(ent, map, bonkSound, block, tile, false);
												}
												else if (tileEntity != null && tileEntity.Bonk(ent))
												{
													if (tileEntity.Dead)
													{
														bonkSound = BreakBlock(ent, map, bonkSound, block, tileEntity, false);
													}
													else
													{
														Entity.BonkFromBelow(map, block.Rect, ent, ref playSoundForBonkFromBelow);
													}
												}
												else
												{
													// something has failed, usually a shield, or a breakable tile
													// give the fallback sound
													bonkSound = BonkSoundExtensions.Max(bonkSound, BonkSound.Default);
												}

												// Any bonk uses up the flying bonk.
												player.CanFlyingBonk = false;
											}
											else
											{
												if (ent.AI != null)
													ent.AI.OnCollideV(tileH);
											}
										}
										else if (hitSide)
										{
											// Top of the head - downward motion
											if (!tile.IsPlatform || ent.IsOnPlatform(tile, tileH, boxV))
											{
												// Platforms only count as floor when IsOnPlatform
												// confirms it.
												ent.SpeedY = 0;
												ent.Y = tileH.Top;
												collisionPushResults[2] = ent.Position;

												ent.JumpAnchorXSpeed = 0f;

												ent.GetCollisionInfo(out volume, out boxH, out boxV, out boxVTop, out boxVBottom); // refresh

												if (blockAnchor != null)
													AddCrusher(blockAnchor, false, blockAnchor.AnchorMovement.Y < 0);

												if (block.Layer != null && block.Layer.Anchor != null)
													AddCrusher(block.Layer.Anchor, false, block.Layer.Anchor.AnchorMovement.Y < 0);

												// Brick hit!
												if (ent.JumpStyle == JumpStyle.Spin && tile.Breakable)
												{
													// A spin landing breaks breakable floor instead of
													// standing on it. The bounce after the scan replaces
													// the landing.
													BlockParticle.SpawnBlockParticles(block, tile);
													map.RemoveTile(block);
													breakJumpPowerup = true;
													bonkSound = BonkSoundExtensions.Max(bonkSound, BonkSound.RockSmash);
												}
												else
												{
													// A block entity anchor takes priority over the
													// layer's anchor.
													if (blockAnchor != null && !ent.Flying)
													{
														ent.Anchor = blockAnchor;

														if (ent.Anchor != null)
															anchors.Add(ent.Anchor);
													}
													else if (block.Layer != null && !ent.Flying)
													{
														ent.Anchor = block.Layer.Anchor;

														if (ent.Anchor != null)
															anchors.Add(ent.Anchor);
													}

													groundInfo.OnGround = true;
													groundInfo.Slippery = tile.Slippery;

													// The ground is slippery if the tile is, if the
													// block entity is frozen, or if the tile entity
													// reports a slippery surface.
													if (blockEntity != null && !groundInfo.Slippery)
													{
														groundInfo.Slippery = blockEntity.IsFrozen;
													}

													if (tileEntity != null && !groundInfo.Slippery)
														groundInfo.Slippery = tileEntity.IsSlipperySurface;

													if (ent.AI != null)
														ent.AI.OnCollideV(tileH);
												}
											}
										}
									}
								}
							}
						}

						if (breakJumpPowerup)
						{
							// Clears grounding so the entity leaves the floor with a bounce of
							// 1.2.
							groundInfo = default;
							ent.Bounce(1.2);
						}

						// Without edge tiles, entities are kept within the map width unless they
						// may walk off. Edge pushes fill the same slots as wall pushes, so they
						// can also count as squeezing.
						if (!map.Parent.EdgeTiles && !ent.WalkOffSideOfWorld)
						{
							if (ent.X < boxH.Width / 2)
							{
								ent.X = boxH.Width / 2;
								ent.SpeedX = 0;
								ent.JumpAnchorXSpeed = 0;
								collisionPushResults[3] = ent.Position;
							}
							else if (ent.X > map.Width - boxH.Width / 2)
							{
								ent.X = map.Width - boxH.Width / 2;
								ent.SpeedX = 0;
								ent.JumpAnchorXSpeed = 0;
								collisionPushResults[1] = ent.Position;
							}
						}

						// Applied at the end of every pass, using ground state accumulated since
						// the first pass.
						ent.Ground(groundInfo.OnGround, groundInfo.Slippery);
					}
				}
				else
				{
					// Entities that cannot collide, or are dying, are never grounded, and no slope
					// or wall checks run for them.
					ent.Ground(false, false);
				}

				// Move on carriable platforms
				if (ent.OnGround && ent.Anchor != null && ent.CanCollide)
					ent.Anchor.Anchoring(ent);

				// Apply edge physics on platforms' entities
				foreach (var anchor in anchors)
					anchor.AnchorTouched(ent);
			}

			// Leaving liquid while moving up counts as a jump. Being in liquid never does.
			if (wasInLiquid && !ent.InLiquid)
				ent.Jumping = ent.SpeedY < 0;

			if (ent.InLiquid)
				ent.Jumping = false;

			// Being pushed both onto a floor and below a ceiling, or both left and right, in one
			// step suggests squeezing.
			bool didClampUp = collisionPushResults[2].HasValue && collisionPushResults[4].HasValue;
			bool didClampSide = collisionPushResults[1].HasValue && collisionPushResults[3].HasValue;
			bool didClamp = didClampUp || didClampSide;

			if (didClamp is true)
			{
				// Any bonk sound is dropped, and the overlap test must still find a blocking tile
				// for the squeeze to count.
				bonkSound = BonkSound.None;
				didClamp = IsSquished(false, ent, map, entIndex);
			}

			if (didClamp is true)
			{
				var squishState = false;

				foreach (var crusherActive in crushers)
				{
					// Entity crushers that are not both Crusher and crushing get their collision
					// disabled for this entity, so it can pass through them. In that case the
					// position is not reverted.
					var crusher = crusherActive.Key;
					var crushInfo = crusherActive.Value;

					// Map layers do not disable collisions, and are always solid.
					if (crusher is Entity cEnt)
					{
						if (crusher.Crusher && crushInfo.IsCrushing)
							continue;

						ent.AddDisabledBlockEntity(cEnt);
						collidedWithBlockEntities.Add(cEnt);
						squishState = true;
					}
				}

				if (squishState is false)
				{
					// No entity crusher could be disabled. Recheck with the shrunken bottom box,
					// revert to the pre-move position, and die only if some Crusher was moving
					// into the entity.
					didClamp = IsSquished(true, ent, map, entIndex);

					ent.Position = posOld;

					applyCrush = false;

					if (didClamp)
					{
						// if crushing -- who cares about us? die
						foreach (var crusherActive in crushers)
						{
							var crusher = crusherActive.Key;
							var crushInfo = crusherActive.Value;

							if (crusher != null && crusher.Crusher && crushInfo.IsCrushing)
							{
								applyCrush = true;
								break;
							}
						}
					}

					if (applyCrush is false)
					{
						// we crushed somebody else. move us up 1px and hope for the best...
						ent.Y = Calc.Ceiling(ent.Position.Y);
						ent.X += ent.MoveDir * 1.0f / 4 / 16;
					}
				}
			}

			// Crushing is ignored for entities that cannot be killed.
			if (applyCrush && ent.CanBeKilled)
				ent.Die();

			if (player is not null && player.Flying)
				bonkSound = BonkSound.None;

			// Receives every disabled block entity the entity overlapped this step, plus any
			// crushers it was made to pass through.
			ent.UpdateDisabledBlockEntities(collidedWithBlockEntities);
		}

		/// <summary>
		/// The first mode tests the full horizontal and vertical boxes. The crushing mode tests
		/// only the bottom box, shrunk by 1.1 pixels per side. In either mode, standing at or below
		/// a slope surface inside a slope tile counts as squished.
		/// </summary>
		private static bool IsSquished(bool checkForCrushing, Entity ent, MapInstance map, int entityBlockID)
		{
			ent.GetCollisionInfo(out var volume, out var boxH, out var boxV, out var boxVTop, out var boxVBottom);

			RectangleF testL, testR;

			if (!checkForCrushing)
			{
				testL = boxH;
				testR = boxV;
			}
			else
			{
				testL = DeflateRect(boxVBottom, 1.1 / Core.TileSize);
				testR = RectangleF.Empty;
			}

			foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), (float)ent.Z))
			{
				var blockH = block.Rect;
				var tile = GetTileInfo(map, block.TileID, block.EntityID);
				var slopeTile = tile.Slope;

				if (slopeTile.IsSlope)
				{
					if (!blockH.Contains(ent.Position))
						continue;

					// The surface Y is computed the same way as in slope snapping: block bottom
					// minus the interpolated height at this X.
					var movePct = (ent.X - blockH.Left) / blockH.Width;
					var yAdd = blockH.Bottom - Calc.Lerp(slopeTile.Left, slopeTile.Right, movePct);

					if (ent.Y >= yAdd)
					{
						// Crushed into slope
						return true;
					}
				}
				else if (!tile.IsPlatform || ent.IsOnPlatform(tile, blockH, boxV))
				{
					// Normal block
					if (entityBlockID != block.EntityID && !IsDisabledBlockEntity(block.EntityID, ent))
					{
						if (testL.Intersects(blockH) || testR.Intersects(blockH))
						{
							// Crushed
							return true;
						}
					}
				}
			}

			return false;
		}

		private static BonkSound BreakBlock(Entity ent, MapInstance map, BonkSound bonkSound, PhysicsBlock block, Entity tileEnt, bool hitstop)
		{
			return BreakBlock(ent, map, bonkSound, block, null, tileEnt, hitstop);
		}

		private static BonkSound BreakBlock(Entity ent, MapInstance map, BonkSound bonkSound, PhysicsBlock block, TileInfo tile, bool hitstop)
		{
			return BreakBlock(ent, map, bonkSound, block, tile, null, hitstop);
		}

		/// <summary>
		/// Keeps the louder of the current sound and RockSmash. It spawns particles from the tile
		/// entity when given, otherwise from the tile. Then it removes the tile, bonks from below,
		/// and optionally stops the game for 3 via Hitstop.
		/// </summary>
		private static BonkSound BreakBlock(Entity ent, MapInstance map, BonkSound bonkSound, PhysicsBlock block, TileInfo tile, Entity tileEnt, bool hitstop)
		{
			// bonkSound might be set from resolving bonking monitors
			bonkSound = BonkSoundExtensions.Max(bonkSound, BonkSound.RockSmash);

			if (tileEnt is not null)
				BlockParticle.SpawnBlockParticles(block, tileEnt);
			else
				BlockParticle.SpawnBlockParticles(block, tile);

			map.RemoveTile(block);
			Entity.BonkFromBelow(map, block.Rect, ent, ref playSoundForBonkFromBelow);

			if (hitstop)
				Hitstop.Stop(3);

			return bonkSound;
		}

		/// <returns>Null if the index is not within range.</returns>
		public static Entity? GetBlockEntity(int entityID)
		{
			// Out-of-range IDs, including -1 for the entity's own slot, return null rather than
			// throwing.
			if (entityID < 0 || entityID >= blockEntities.Count)
				return null;

			return blockEntities[entityID];
		}

		/// <summary>
		/// Out-of-range IDs are never disabled, so ordinary tiles always collide.
		/// </summary>
		private static bool IsDisabledBlockEntity(int entityID, Entity source)
		{
			if (entityID < 0 || entityID >= blockEntities.Count)
				return false;

			return source.IsDisabledBlockEntity(blockEntities[entityID]);
		}

		public static LiquidInfo GetLiquidEnv(Entity ent, double offset = 0)
		{
			if (ent.Map is null || ent is null)
				return default;

			// Samples at half the sprite height above Y, plus the offset. A 2-tall sprite at Y 10
			// with no offset samples at Y 9.
			int spriteSizeY = Math.Max(1, ent.Sprite == null ? 1 : ent.Sprite.SizeY);
			var pos = new PointF(ent.X, ent.Y - spriteSizeY / 2.0 + offset);

			return GetLiquidEnv(ent, ent.Map, pos);
		}

		public static LiquidInfo GetLiquidEnv(Entity ent, MapInstance map, PointF waterPos) =>
			GetLiquidEnv(ent, map, waterPos, out _);

		public static LiquidInfo GetLiquidEnv(Entity ent, MapInstance map, PointF waterPos, out PointF tilePos)
		{
			// Starts from the map-wide water level. Each active layer whose tile under the point
			// is water or lava can raise the result.
			var relevant = new LiquidInfo(map.WaterLevel ? LiquidType.Water : LiquidType.None);

			tilePos = PointF.Zero;

			if (map == null)
				return default;

			foreach (MapLayer layer in map.ActiveLayers)
			{
				var p = new Point((int)Math.Floor(waterPos.X - layer.Offset.X), (int)Math.Floor(waterPos.Y - layer.Offset.Y));

				// Points below a layer read its bottom row, so liquid in the last row extends
				// downward.
				if (p.Y >= layer.Area.Bottom)
					p = new Point(p.X, layer.Area.Bottom - 1);
				if (layer.Area.Contains(p))
				{
					MapTile tile = layer.Tiles[p.X - layer.Area.Left, p.Y - layer.Area.Top];
					TileInfo tileInfo = map.GetTile(tile.ID);
					if (tileInfo.Water || tileInfo.Lava)
					{
						// Whichever LiquidType has the larger underlying value wins, so a later
						// lower-valued type cannot replace it. The TileInfo and tilePos still come
						// from the latest matching layer.
						relevant = new LiquidInfo((LiquidType)Math.Max((byte)relevant.Type, tileInfo.Lava ? (byte)LiquidType.Lava : (byte)LiquidType.Water), tileInfo);
						tilePos = new PointF(p.X + layer.Offset.X, p.Y + layer.Offset.Y);
					}
				}
			}

			return relevant;
		}

		/// <summary>
		/// Deflates a <see cref="RectangleF"/> by an amount, while maintaining a minimum of 0.5px from the bottom, and 0.5 right.
		/// </summary>
		private static RectangleF DeflateRect(RectangleF rect, double margin) => DeflateRect(rect, margin, margin);

		/// <summary>
		/// Deflates a <see cref="RectangleF"/> by an amount, while maintaining a minimum of 0.5px from the bottom, and 0.5 right.
		/// </summary>
		private static RectangleF DeflateRect(RectangleF rect, double marginH, double marginV)
		{
			// Shrinks each side by the margin around the centre, with a floor of 1/128 tile. A
			// width of 0.5 with margin 0.1 becomes 0.3.
			var w = rect.Width > marginH * 2 ? rect.Width - marginH * 2 : (1.0 / 128f);
			var h = rect.Height > marginV * 2 ? rect.Height - marginV * 2 : (1.0 / 128f);

			return new RectangleF(rect.Center.X - w / 2, rect.Center.Y - h / 2, w, h);
		}

		/// <summary>
		/// Determines if the Entity would intersect against a tile placed at the body position.
		/// </summary>
		public static bool HasCollisions(Entity ent, double margin = 0) =>
			HasCollisions(ent, margin, margin);

		/// <summary>
		/// Determines if the Entity would intersect against a tile placed at the body position, with margins specified for the X and Y axii.
		/// </summary>
		public static bool HasCollisions(Entity ent, double marginH, double marginV)
		{
			// Margins apply to both boxes, so a positive margin ignores contact at the very edges.
			ent.GetCollisionInfo(out var area, out var colH, out var colV);

			colH = DeflateRect(colH, marginH, marginV);
			colV = DeflateRect(colV, marginH, marginV);

			return HasCollisions(ent, area, colH, colV);
		}

		/// <summary>
		/// Tests if a rectangle overlaps with any blocks in the given tilemap.
		/// </summary>
		public static bool HasCollisions(Entity ent, Rectangle volume, RectangleF colH, RectangleF colV)
		{
			// Slope tiles are ignored. The first overlap with either box ends the search.
			var map = ent.Map;
			bool collide = false;
			foreach (var block in GetCollisions(map, volume, ent, ent.IsPlayer(), (float)ent.Z))
			{
				var tile = GetTileInfo(map, block.TileID, block.EntityID);
				var slopeTile = tile.Slope;

				if (!slopeTile.IsSlope)
				{
					if (colH.Intersects(block.Rect) || colV.Intersects(block.Rect))
					{
						collide = true;
						break;
					}
				}
			}

			return collide;
		}

		/// <summary>
		/// Creates a relational object that contains data about the state of tile collisions with a physics world.
		/// </summary>
		public static PhysicsCollisions GetCollisions(MapInstance map, Rectangle volume, Entity physicsTarget, bool isPlayer, float depth, bool excludeEntities = false, float waterWalkX = 0, float waterWalkY = 0, double? topdownHeight = null)
		{
			// Passes the current topdown flag, the entity's projectile passability, and the
			// blockingLayers and blockEntities lists as they stand at the time of the call.
			collisions.SetProps(
				topdown, physicsTarget, isPlayer, Entity.IsProjectilePassable(physicsTarget), blockingLayers, blockEntities, map, volume,
				depth, excludeEntities, waterWalkX, waterWalkY, topdownHeight);

			return collisions;
		}

		/// <summary>
		/// Accumulates landing results from slope and floor checks. It is declared once per entity
		/// step, so grounding found in one pass carries into later passes unless a spin-break
		/// bounce clears it.
		/// </summary>
		private struct GroundInfo
		{
			public bool OnGround;
			public bool Slippery;
		}
	}
}
