/*
 * Base class for map objects. It holds position, speed and facing, handles jump timing with coyote
 * and buffer windows, manages carrying and kicking, freezing in ice, emotes and per-entity damage
 * immunity, and picks the sprite frame to draw. The constructor sets defaults, then lets the map
 * JSON override them through SetProperties. Input methods such as Jump, Move, Run, Pickup and
 * Crouch record intent for the current frame. Update acts on that intent, clears it, advances the
 * animation and repositions any carried entity, so the input methods must be called before Update
 * each frame. Render asks GetTex, which walks a fixed priority chain of animation states. Static
 * helpers cover lighting, screen visibility, octant direction and hostility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Coroutines;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	/// <summary>
	/// Subclasses supply the AI (CreateAI), the copy logic (_Clone) and whether movement physics
	/// applies; everything else has a default that can be overridden.
	/// </summary>
	public abstract class Entity : IDamageSource
	{
		public const double UpDownRunSpeedScalar = 1.2;
		public const double RunSpeedScalar = 1.3;
		/// <summary>
		/// IsApex treats a vertical speed smaller in magnitude than this, times its scalar, as the
		/// top of a jump; for example a SpeedY of -0.02 counts as apex.
		/// </summary>
		public const double ApexSpeedThreshold = 0.025;
		public const double JumpSpeed = 0.07687499999999999;
		/// <summary>
		/// Default scalar for Bounce, so a bounce launches at 0.076875 × 1.2 = 0.09225 tiles per
		/// tick upward.
		/// </summary>
		public const double BounceJumpHeightScalar = 1.2;
		/// <summary>
		/// Margins in tiles that PlaySoundIfVisible adds around the camera, so sounds from entities
		/// just off screen are still heard.
		/// </summary>
		public const double RespawnMarginTilesX = 2d;
		public const double RespawnMarginTilesY = 4d;
		public const double EnemyHurtPlayerImmunitySeconds = 0.5;
		public const double BossBoopedAnimSpeed = 0.35;
		public const double BossFrozenScalar = 0.67;
		public const double BossFreezeSeconds = 2;

		/// <summary>
		/// Lets GatherFields collect every instance field declared on Entity, public or not.
		/// </summary>
		public static readonly BindingFlags PubPrivInst = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

		/// <summary>
		/// Ground pushes the coyote deadline this far ahead each grounded tick, so a jump is still
		/// accepted briefly after walking off a ledge.
		/// </summary>
		public static readonly TimeSpan CoyoteTime = TimeSpan.FromSeconds(.1);
		public static readonly TimeSpan WallJumpCoyoteTime = TimeSpan.FromSeconds(.15);
		/// <summary>
		/// A jump pressed this long before landing is replayed by Land.
		/// </summary>
		public static readonly TimeSpan JumpBufferTime = TimeSpan.FromSeconds(.1);
		/// <summary>
		/// In advanced shoot mode, the shoot frame is shown this long after playerShootTime.
		/// </summary>
		public static readonly TimeSpan PlayerShootDuration = TimeSpan.FromSeconds(.2);
		/// <summary>
		/// A frozen entity breaks free after FrozenDuration; during the final
		/// FrozenBreakoutDuration (from 3 s to 5 s) it jiggles and its frame is pinned.
		/// </summary>
		public static readonly TimeSpan FrozenDuration = TimeSpan.FromSeconds(5);
		public static readonly TimeSpan FrozenBreakoutDuration = TimeSpan.FromSeconds(2);

		/// <summary>
		/// Shared by all entities; used for idle-animation timing and for jiggle particle
		/// placement.
		/// </summary>
		private static RNG idleRandom = new RNG();

		/// <summary>
		/// Subclasses may assign animState before the base constructor body runs; the constructor
		/// keeps such an instance and only reinitializes it.
		/// </summary>
		protected AnimState animState;
		protected JVal data;

		/// <summary>
		/// When set, Update resumes this coroutine once per frame while dying, and the entity
		/// becomes Dead when the coroutine finishes.
		/// </summary>
		protected Coroutine<int> deathCo;

		private ISprite sprite;

		private bool moving;
		private bool jumping;
		private JumpStyle jumpStyle, jumpInputStyle;
		/// <summary>
		/// 0 means no jump input since the last Update, 1 means pressed this frame, 2 means held;
		/// Update resets it to 0 after acting on it.
		/// </summary>
		protected int jumpingThisFrame;
		private bool onGround;
		/// <summary>
		/// Game time up to which a jump from the ground is still allowed.
		/// </summary>
		private TimeSpan coyoteTimeout;
		/// <summary>
		/// Game time up to which a jump press made in the air may be replayed on landing.
		/// </summary>
		protected TimeSpan jumpBufferTimeout;
		private bool crouchInput;
		private bool kicking;
		/// <summary>
		/// In advanced shoot mode, the game time shooting started; TimeSpan.Zero means not
		/// shooting.
		/// </summary>
		private TimeSpan playerShootTime;
		private bool shooting;
		/// <summary>
		/// Set by Pickup and consumed by Update; carrying continues only while this is set each
		/// frame.
		/// </summary>
		private bool pickupInput;

		/// <summary>
		/// Non-null exactly while frozen (see IsFrozen); it replaces Sprite for drawing.
		/// </summary>
		private ISprite iceSprite;
		private TimeSpan frozenTime = TimeSpan.Zero;
		/// <summary>
		/// Frame count a player must stand still before the idle animation plays, rerolled from
		/// idleRandom in the range 45 to 180.
		/// </summary>
		private int nextIdle = idleRandom.Next(45, 180);

		/// <summary>
		/// Last horizontal direction, -1 or 1; Update applies it to Mirror when
		/// ApplyMovementPhysics is true.
		/// </summary>
		protected int lastMoveDir;

		private EmoteAnim emote;
		/// <summary>
		/// Emote playback position, advanced separately from animState and copied into it each
		/// frame.
		/// </summary>
		private double emoteFrame;
		/// <summary>
		/// Time spent holding the last emote frame after the emote animation has looped.
		/// </summary>
		private TimeSpan emoteFreezeTime;

		/// <summary>
		/// Set by Die(true); Update then fades Alpha instead of waiting for a fall or a coroutine.
		/// </summary>
		protected bool deathFade;

		/// <summary>
		/// Created on first AddDisabledBlockEntity; null means no entities are excluded.
		/// </summary>
		private HashSet<Entity> disabledBlockEntityCollisions;
		protected bool slipping;

		/// <summary>
		/// Null means no order was configured; DrawOrder then reports the default value.
		/// </summary>
		protected SpriteDrawOrder? drawOrder;

		/// <summary>
		/// Current ice-breakout shake state; its Offset is added to the render position.
		/// </summary>
		private JiggleInfo jiggle;
		private bool preserveSpeed;

		/// <summary>
		/// Created lazily through immunityList; null means no immunities, so the read paths check
		/// it directly.
		/// </summary>
		private List<ImmunityEntry> _immunityList;
		protected CollisionBoxStyle collisionStyle;

		/// <summary>
		/// Deterministic per-entity seed from MakeRngHash; it is never zero.
		/// </summary>
		public int FixedRngHash;

		/// <summary>
		/// Per-entity animation multiplier exposed as AnimSpeed; Animate multiplies it with its own
		/// local speed.
		/// </summary>
		protected double animSpeed = 1d;

		public Entity(int id, ISprite sprite, JVal data, Vector2 pos)
		{
			// An id of 0 asks the map to allocate a fresh entity ID.
			if (id == 0)
			{
				id = Map.MakeEntID();
			}

			ID = id;

			// Falls back to any data a subclass already set, then forces an object so later key
			// lookups are valid.
			this.data = data.NullCoalesce(this.data).NullCoalesceObject();

			X = pos.X;
			Y = pos.Y;
			// Z starts at ground height Y; the "height" property raises it, and top-down rendering
			// uses Z - Y for depth.
			Z = Y;

			this.sprite = sprite;

			animState = animState ?? new AnimState();
			animState.Reinitialize();
			SpeedScalar = new SpeedScalar(1, 1);
			JumpScalar = 1.0;
			GravityScalar = 1.0;
			LightSize = new SizeF(6, 6);
			ApplyPhysics = true;
			CanBeKilled = true;
			RenderOffset = new Vector2(0, 0);
			CanMirror = true;
			CanCollide = true;
			ActivationGroup = JVal.Null;
			Visible = true;
			Alpha = 1;
			AnimOverride = AnimType.None;
			HasDropShadow = true;
			Friction = 1.0f;
			// Runs after X, Y and ID are set because the hash mixes all three.
			MakeRngHash();

			// Applied after every default so map-supplied values win over them.
			if (this.data.IsObject)
			{
				SetProperties(this.data);
			}
		}

		public abstract bool ApplyMovementPhysics { get; }

		protected double frame
		{
			get { return animState.Frame; }
			set { animState.Frame = value; }
		}

		/// <summary>
		/// Mixes the type name hash, the integer tile position and the ID with a multiply-add
		/// chain, so the same entity at the same spot always gets the same seed.
		/// </summary>
		private void MakeRngHash()
		{
			int seed = -2005206849;
			seed = seed * -1521134295 + this.GetType().Name.GetUniqueHash();
			seed = seed * -1521134295 + (int)X * 9679;
			seed = seed * -1521134295 + (int)Y * 74353;
			seed = seed * -1521134295 + ID;
			FixedRngHash = seed;
			// Zero is mapped to 1 so the hash is never zero.
			if (FixedRngHash == 0)
				FixedRngHash = 1;
		}

		/// <summary>
		/// Appends Entity's own public and non-public instance fields; subclasses override this to
		/// add theirs.
		/// </summary>
		public virtual List<FieldInfo> GatherFields(List<FieldInfo> fields)
		{
			return fields.Add(typeof(Entity).GetFields(PubPrivInst));
		}

		protected abstract BaseAI CreateAI();
		protected abstract Entity _Clone();

		/// <summary>
		/// Adds a callback that is run when the current animation gets to a given
		/// frame.
		/// </summary>
		public void ListenAnimEvent(AnimState.AnimEventDelegate callback)
		{
			animState.OnAnimEvent += callback;
		}

		/// <summary>
		/// Moving an entity through here also rehashes it, because FixedRngHash depends on
		/// position.
		/// </summary>
		public void InitPos(Vector2 pos)
		{
			X = pos.X;
			Y = pos.Y;
			Z = Y;
			MakeRngHash();
		}

		/// <summary>
		/// Each key is applied only when its JSON value has the expected type; values of other
		/// types are ignored without error.
		/// </summary>
		public virtual void SetProperties(JVal json)
		{
			if (json.ContainsKey(("hideUnlessChar")))
			{
				if (json["hideUnlessChar"].IsString)
				{
					string val = json["hideUnlessChar"];
					// A temporary active player set on the map takes precedence over the core's
					// active player; the name comparison ignores case.
					PlayerType player = RalsaFen.Maps.Map.TempActivePlayer ?? Core.GetActivePlayer();
					if (!StringHelper.CaseInsensitiveComparer.Equals(val, player.ToStringCached((int)player)))
					{
						this.Visible = false;
					}
				}
			}
			if (json.ContainsKey(("flip")))
			{
				if (json["flip"].IsBool)
				{
					this.Mirror = json["flip"];
				}
			}
			if (json.ContainsKey(("respawn")))
			{
				if (json["respawn"].IsBool)
				{
					this.Respawns = json["respawn"];
				}
			}
			// "respawns" is read after "respawn", so when both are present "respawns" wins; only
			// this spelling registers the type with the entity pool.
			if (json.ContainsKey(("respawns")))
			{
				if (json["respawns"].IsBool)
				{
					this.Respawns = json["respawns"];
					if (Core.CanReflect)
						EntityPool.DetectedPooledEntityTypes.Add(this.GetType());
				}
			}
			if (json.ContainsKey(("visible")))
			{
				if (json["visible"].IsBool)
				{
					this.Visible = json["visible"];
				}
			}
			if (json.ContainsKey(("upsideDown")))
			{
				if (json["upsideDown"].IsBool)
				{
					this.Flipped = json["upsideDown"];
				}
			}
			if (json.ContainsKey(("lightRadius")))
			{
				if (json["lightRadius"].IsNumber)
				{
					// Scales the existing light size; with the 6×6 default, a value of 2 gives a
					// 12×12 light.
					double lightScalar = json["lightRadius"];
					LightWidth *= lightScalar;
					LightHeight *= lightScalar;
				}
			}

			if (json.ContainsKey(("group")))
			{
				// Stored as raw JSON with no type check, so groups may be strings, numbers or
				// other values.
				ActivationGroup = json["group"];
			}
			if (json.ContainsKey(("actor")))
			{
				if (json["actor"].IsString)
				{
					ActorName = json["actor"];
				}
			}
			if (json.ContainsKey(("dialog")))
			{
				if (json["dialog"].IsString)
				{
					Dialog = json["dialog"];
				}
			}
			if (json.ContainsKey(("speed")))
			{
				if (json["speed"].IsNumber)
				{
					SpeedScalar = new SpeedScalar(SpeedScalar.BaseScalar, json["speed"]);
				}
			}
			if (json.ContainsKey(("palette")))
			{
				if (json["palette"].IsString)
				{
					Pal = Palette.GetOrCreatePalette(json["palette"]);
				}
			}
			if (json.ContainsKey(("drawOrder")))
			{
				if (json["drawOrder"].IsString && Enum.TryParse(json["drawOrder"], true, out SpriteDrawOrder val))
					DrawOrder = val;
			}
			// Any bool value here keeps the entity active while far away and activates it at level
			// start.
			if (json.ContainsKey(("alwaysActive")))
			{
				if (json["alwaysActive"].IsBool)
				{
					this.DeactivateIfNotNearby = false;
					this.ActivateOnLevelStart = true;
				}
			}
			if (json.ContainsKey(("arenaExempt")))
			{
				if (json["arenaExempt"].IsBool)
				{
					this.ArenaExempt = json["arenaExempt"];
				}
			}
			if (json.ContainsKey(("ghostly")))
			{
				if (json["ghostly"].IsBool)
				{
					this.IsGhostly = json["ghostly"];
				}
			}
			if (json.ContainsKey(("finishArena")))
			{
				if (json["finishArena"].IsBool)
				{
					this.AlwaysFinishArena = json["finishArena"];
				}
			}
			if (json.ContainsKey(("height")))
			{
				if (json["height"].IsNumber)
				{
					// Adds to Z rather than setting it, so the height is relative to the spawn Y.
					Z += json["height"];
				}
			}
			if (json.ContainsKey(("hasDropShadow")))
			{
				if (json["hasDropShadow"].IsBool)
				{
					HasDropShadow = json["hasDropShadow"];
				}
			}
		}

		public void SetAnimFrame(double frame)
		{
			if (animState == null)
				return;

			animState.Frame = frame;
		}

		/// <summary>
		/// Entities in this set are excluded from block-style collision with this one.
		/// </summary>
		public bool IsDisabledBlockEntity(Entity entity)
		{
			if (disabledBlockEntityCollisions == null)
			{
				return false;
			}

			return disabledBlockEntityCollisions.Contains(entity);
		}

		public bool AddDisabledBlockEntity(Entity entity)
		{
			if (disabledBlockEntityCollisions == null)
			{
				disabledBlockEntityCollisions = new HashSet<Entity>();
			}

			return disabledBlockEntityCollisions.Add(entity);
		}

		/// <summary>
		/// Replaces the set's contents only if the set already exists; it does not create one.
		/// </summary>
		public void UpdateDisabledBlockEntities(HashSet<Entity> disabledBlockEntities)
		{
			if (disabledBlockEntityCollisions == null)
			{
				return;
			}

			disabledBlockEntityCollisions.Clear();

			foreach (Entity entity in disabledBlockEntities)
			{
				disabledBlockEntityCollisions.Add(entity);
			}
		}

		/// <summary>
		/// Entries with a positive Timeout hold an absolute expiry time. Entries with zero or
		/// negative Timeout last while the hitboxes overlap; after they separate, zero is dropped
		/// at once, and a negative value is dropped once game time reaches its absolute value.
		/// </summary>
		public void UpdateImmunityList()
		{
			if (_immunityList != null)
			{
				List<ImmunityEntry> it = immunityList;

				Rectangle hb = GetHitbox();
				// Iterates backward so RemoveAt does not skip the following entry.
				for (int i = it.Count - 1; i >= 0; --i)
				{
					if (it[i].Timeout > TimeSpan.Zero)
					{
						if (it[i].Timeout <= Time.Game)
						{
							it.RemoveAt(i);
						}
					}
					else if (!hb.Intersects(it[i].Entity.GetHitbox()))
					{
						if (it[i].Timeout == TimeSpan.Zero || -it[i].Timeout <= Time.Game)
						{
							it.RemoveAt(i);
						}
					}
				}
			}
		}

		private List<ImmunityEntry> immunityList => _immunityList ?? (_immunityList = new List<ImmunityEntry>(0));

		/// <summary>
		/// Linear search by reference; a null entity is never matched.
		/// </summary>
		public bool IsImmuneTo(Entity entity)
		{
			if (entity == null)
			{
				return false;
			}

			if (_immunityList == null)
			{
				return false;
			}

			List<ImmunityEntry> it = immunityList;

			for (int i = 0; i < it.Count; ++i)
			{
				if (it[i].Entity == entity)
				{
					return true;
				}
			}

			return false;
		}

		public void AddImmunity(Entity ent)
		{
			AddImmunity(new ImmunityEntry(ent, TimeSpan.Zero));
		}

		/// <summary>
		/// Zero means immune until separated. Positive means immune until now + timeout. Negative
		/// means immune while overlapping and then for a further |timeout|; for example, at game
		/// time 10 s with -2 s the stored value is -12 s.
		/// </summary>
		public void AddImmunity(Entity ent, TimeSpan timeout)
		{
			if (timeout == TimeSpan.Zero)
			{
				AddImmunity(new ImmunityEntry(ent, timeout));
			}
			else if (timeout > TimeSpan.Zero)
			{
				AddImmunity(new ImmunityEntry(ent, Time.Game + timeout));
			}
			else
			{
				AddImmunity(new ImmunityEntry(ent, -(Time.Game - timeout)));
			}
		}

		/// <summary>
		/// At most one entry per entity: a new entry replaces an existing one for the same entity.
		/// </summary>
		public void AddImmunity(ImmunityEntry entry)
		{
			List<ImmunityEntry> it = immunityList;

			for (int i = 0; i < it.Count; ++i)
			{
				if (it[i].Entity == entry.Entity)
				{
					it[i] = entry;
					return;
				}
			}

			it.Add(entry);
		}

		// return false to abort death
		protected virtual bool CanFinishDeathFade()
		{
			return true;
		}

		/// <summary>
		/// Only sprite widths 1 and 2 have ice assets, mirrored to match facing. Taller sprites use
		/// consecutive asset types offset by height - 1, and a shell entity in its shell counts as
		/// half height (at least 1).
		/// </summary>
		public virtual void Freeze()
		{
			if (Sprite == null)
				return;

			AssetType spriteType = AssetType.None;
			switch (Sprite.SizeX)
			{
				case 1:
					spriteType = Mirror ? AssetType.IceL1x1 : AssetType.IceR1x1;
					break;

				case 2:
					spriteType = Mirror ? AssetType.IceL2x1 : AssetType.IceR2x1;
					break;
			}

			if (spriteType < 0)
				return;

			int itemHeight = Sprite == null ? 1 : Sprite.SizeY;

			if (this is IShellEntity shell)
			{
				if (shell.ShellState != null && shell.ShellState.InShell)
				{
					itemHeight = Math.Max(1, itemHeight / 2);
				}
			}
			
			spriteType += itemHeight - 1;

			// If the asset lookup throws, the error is logged and iceSprite and frozenTime stay as
			// they were, so the entity remains unfrozen.
			try
			{
				iceSprite = Assets.Get<ISprite>(spriteType);
				frozenTime = Time.Game;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Error icing {GetType().Name} of type {ex.GetType().FullName}: {ex.Message}");
			}
		}

		/// <summary>
		/// JumpInputHeld is set so ReducedJumpGravity applies, as it would for a held jump.
		/// </summary>
		public virtual void Bounce(double scalar = BounceJumpHeightScalar)
		{
			Jumping = true;
			JumpInputHeld = true;
			SpeedY = -(JumpSpeed * scalar);
			onGround = false;
		}

		public void SetAI(BaseAI ai)
		{
			this.AI = ai;
		}

		/// <summary>
		/// Skipped when the current Game mode disables AI ticking, unless the AI asks to always
		/// tick; frozen or inactive entities never tick.
		/// </summary>
		public virtual void TickAI()
		{
			bool alwaysTickAI = AI != null && AI.AlwaysTickAI;

			if (Core.CurrentMode is Game g && g.DoNotTickAI && !alwaysTickAI)
				return;

			if (Activated && !IsFrozen)
			{
				if (AI != null)
				{
					AI.Tick();
				}
			}
		}

		/// <summary>
		/// Creates a new AI on each activation, so AI state does not carry over a
		/// Deactivate/Activate cycle.
		/// </summary>
		public virtual void Activate()
		{
			if (!Activated)
			{
				Activated = true;
				AI = CreateAI();
				if (AI != null)
				{
					AI.OnActivate();
				}
			}
		}

		public virtual void Deactivate()
		{
			if (Activated)
			{
				Activated = false;
				if (AI != null)
				{
					AI.OnDeactivate();
				}
			}
		}

		/// <summary>
		/// Copies the anchor's horizontal movement into JumpAnchorXSpeed only when force is true
		/// and an anchor exists.
		/// </summary>
		protected void SetJumpAnchorSpeed(bool force = false)
		{
			if (Anchor != null)
			{
				if (force)
				{
					JumpAnchorXSpeed = (float)Anchor.AnchorMovement.X;
				}
			}
		}

		/// <summary>
		/// Commits the buffered jump style. On a spring anchor it returns before setting Jumping,
		/// leaving the launch to the spring.
		/// </summary>
		public void DoJump()
		{
			jumpBufferTimeout = TimeSpan.Zero;
			jumpStyle = jumpInputStyle;

			JumpInputHeld = true;

			if (Anchor is ISpring)
				return;

			Jumping = true;

			// Still submerged at the jump-out offset, so this is a swim stroke that adds upward
			// speed instead of a full jump.
			if (InLiquid && Physics.GetLiquidEnv(this, Physics.JumpOutOfWaterOffset).Type != LiquidType.None)
			{
				// With JumpScalar 1 the stroke is at most 0.015375; Calc.Alpha of the current
				// SpeedY selects a strength between that and 70% of it.
				double maxSpeed = JumpSpeed * JumpScalar * .2;

				const double MaxSpeedFactor = .7;

				double maxSpeedFactor = maxSpeed * MaxSpeedFactor;
				double speedFactorT = Calc.Alpha(SpeedY - maxSpeed / 2, -maxSpeed, true);
				double speedFactor = Calc.Lerp(maxSpeed, maxSpeedFactor, speedFactorT);

				SpeedY -= speedFactor;

				Swimming = true;

				jumpStyle = JumpStyle.Default;
				ResetAnimation();
			}
			else
			{
				// Faster horizontal motion gives a higher jump; at SpeedX 0.1 the extra is (0.1 -
				// 0.02890625) × 0.5, about 0.0355, for a target of about -0.1124. Math.Min keeps a
				// faster upward speed that is already present.
				double maxSpeed = -JumpSpeed - Math.Max(0, (Math.Abs(SpeedX) - 0.02890625)) * .5;
				maxSpeed *= JumpScalar;
				SpeedY = Math.Min(SpeedY, maxSpeed);
			}

			SetJumpAnchorSpeed();

			OnJump();
			// Clears the coyote window so the same ground contact cannot give a second jump.
			coyoteTimeout = TimeSpan.Zero;
		}

		/// <summary>
		/// Alpha drops by this much per second of game time; 15 takes a fully opaque entity to 0 in
		/// about 1/15 s.
		/// </summary>
		protected virtual double GetDeathFadeScalar()
		{
			return 15;
		}

		/// <summary>
		/// Order matters: landing is checked first, so a jump buffered by Land is handled by the
		/// press logic below in the same call; the per-frame input is then cleared before animating
		/// and positioning carried entities.
		/// </summary>
		public virtual void Update()
		{
			if (Dead)
				return;

			// A dying entity ends through its coroutine, a finished fade, or falling below the
			// kill plane, checked in that order.
			if (Dying)
			{
				if (deathCo != null)
				{
					deathCo.Resume(null);
					if (deathCo.Status == CoStatus.Fin)
						Dead = true;
				}
				else if (deathFade)
				{
					Alpha = Calc.Clamp(Alpha - Time.GameElapsed.Multiply(GetDeathFadeScalar()).TotalSeconds,
						0,
						1);

					if (Alpha <= 0)
					{
						if (CanFinishDeathFade())
							Dead = true;
					}
				}
				else if (Y >= Map.Height + Map.KillPlaneOffset)
				{
					Dead = true;
				}

				return;
			}

			// WasOnGround is set from outside; this catches the first frame of ground contact.
			if (!WasOnGround && OnGround)
				Land();

			if (!TryWallJump())
			{
				if (jumpingThisFrame == 1)
				{
					// On press
					IMultiJump multiJump = this as IMultiJump;
					Player p = this as Player;

					if (!TryExitVehicleWithJump())
					{
						// The multi-jump check comes last, so TryJump is only consulted when no
						// other allowance applies.
						if (!Flying && (Time.Game <= coyoteTimeout || InLiquid ||
							(Core.AntiGrav && Core.CheatsEnabled && p != null && p.IsPlayer) ||
							(multiJump != null && multiJump.TryJump())))
						{
							DoJump();
						}
					}
				}
			}

			// No Jump call since the last Update counts as a release, which ends variable jump
			// height.
			if (Jumping && jumpingThisFrame == 0)
			{
				// On release
				JumpInputHeld = false;
			}

			// Saved before clearing because carrying depends on whether Pickup was called this
			// frame.
			bool hadPickupInput = pickupInput;
			jumpingThisFrame = 0;
			MoveDir = 0;
			UpDownDir = 0;
			Running = false;
			pickupInput = false;

			if (CanMirror)
			{
				if (SpeedX > 0)
				{
					Mirror = false;
				}
				else if (SpeedX < 0)
				{
					Mirror = true;
				}
			}

			Moving = SpeedX != 0 || SpeedZ != 0;

			Animate();

			// A recorded input direction overrides the facing derived from speed, so an entity
			// pushed backward still faces where it was steered.
			if (ApplyMovementPhysics)
			{
				if (lastMoveDir > 0)
				{
					Mirror = false;
				}
				else if (lastMoveDir < 0)
				{
					Mirror = true;
				}
			}

			// Without pickup input this frame, the carried entity is kicked away.
			SetCarriedEntityPosition(hadPickupInput);
		}

		protected virtual bool TryExitVehicleWithJump()
		{
			return false;
		}

		protected virtual bool TryWallJump()
		{
			return false;
		}

		/// <summary>
		/// By default any nonzero direction allows a wall slide.
		/// </summary>
		public virtual bool TryWallSlide(int direction)
		{
			return direction != 0;
		}

		public virtual double GetWallSlideSpeed(double baseSlideSpeed, double normalFallSpeed)
		{
			return baseSlideSpeed;
		}

		protected virtual void SetCarriedEntityPosition(bool hadPickupInput)
		{
			SetCarriedEntityPosition(this, CarryingEntity, !hadPickupInput);
		}

		/// <summary>
		/// Places the carried entity three quarters of the holder's sprite width in front and 0.125
		/// tiles up; for example, a width-1 holder at X 5 facing right puts it at X 5.75. Only a
		/// carried player copies the holder's facing.
		/// </summary>
		public static void SetCarriedEntityPosition(Entity holdingEntity, Entity carriedEntity, bool kick = false)
		{
			if (holdingEntity == null || carriedEntity == null)
				return;

			Player p = carriedEntity as Player;

			if (kick)
			{
				holdingEntity.KickEntity(carriedEntity);
			}
			else
			{
				double spriteOffset = holdingEntity.Sprite == null ? 0 : (holdingEntity.Sprite.SizeX * 3 / 4d);
				if (holdingEntity.Mirror)
				{
					spriteOffset = -spriteOffset;
				}

				const double YOffset = -.125f;
				carriedEntity.X = holdingEntity.X + spriteOffset;
				carriedEntity.Y = holdingEntity.Y + YOffset;
				carriedEntity.Z = holdingEntity.Z;
				if (carriedEntity.CanMirror && p != null)
				{
					carriedEntity.Mirror = holdingEntity.Mirror;
				}
			}
		}

		/// <summary>
		/// Every 16 calls it steps to the next entry of jiggleNumbers and takes that direction as
		/// the offset; particles spawn when the index reaches 3. The result is a new value that the
		/// caller must store.
		/// </summary>
		protected JiggleInfo Jiggle(JiggleInfo jiggle, ISprite jiggleSprite = null, bool spawnParticle = false, string particlePalette = null)
		{
			int ticks = jiggle.Ticks;
			Vector2 offset = jiggle.Offset;
			int index = jiggle.Index;

			ticks++;

			if (ticks % 16 == 0)
			{
				index = (index + 1) % jiggleNumbers.Length;
				offset = GetJiggleVector(index);

				if (index == 3 & spawnParticle && particlePalette != null)
				{
					if (jiggleSprite == null)
						jiggleSprite = Sprite;

					if (jiggleSprite != null)
					{
						RectangleF pv = GetPhysicsVolume(null);
						Palette pal = Palette.GetOrCreatePalette(particlePalette);
						BlockParticle.SpawnRandomBlockParticle(pv, pal, idleRandom);
					}
				}
			}

			return new JiggleInfo(ticks, offset, index);
		}

		/// <summary>
		/// The order in which the eight neighbour offsets are visited; each number is mapped to a
		/// direction by GetJiggleVector.
		/// </summary>
		static readonly int[] jiggleNumbers = new int[] { 1, 7, 3, 5, 4, 0, 2, 6 };

		/// <summary>
		/// Out-of-range indices wrap; for example, index 9 becomes 1, which reads 7 and gives (+1,
		/// +1).
		/// </summary>
		protected Vector2 GetJiggleVector(int index)
		{
			if (index < 0 || index >= jiggleNumbers.Length)
				index = Calc.Mod(index, jiggleNumbers.Length);

			switch (jiggleNumbers[index])
			{
				case 0:
					return new Vector2(-1, -1);
				case 1:
					return new Vector2(+0, -1);
				case 2:
					return new Vector2(+1, -1);
				case 3:
					return new Vector2(-1, 0);
				case 4:
					return new Vector2(+1, 0);
				case 5:
					return new Vector2(-1, +1);
				case 6:
					return new Vector2(+0, +1);
				case 7:
					return new Vector2(+1, +1);
			}
			return Vector2.Zero;
		}

		/// <summary>
		/// Spawns a particle burst over the sprite's rectangle, centred on X with its bottom at Y,
		/// and returns a zeroed JiggleInfo.
		/// </summary>
		protected JiggleInfo StopJiggle(ISprite jiggleSprite = null, bool spawnParticle = false, string particlePalette = null)
		{
			if (spawnParticle && particlePalette != null)
			{
				ISprite testSprite = jiggleSprite ?? Sprite;
				if (testSprite != null)
				{
					RectangleF pv = new RectangleF(X - testSprite.SizeX / 2f, Y - testSprite.SizeY, testSprite.SizeX, testSprite.SizeY);
					Palette pal = Palette.GetOrCreatePalette(particlePalette);
					BlockParticle.SpawnBlockParticles(pv, pal);
				}
			}

			return default(JiggleInfo);
		}

		public virtual void OnPhysicsTick(TimeSpan elapsed)
		{

		}

		public virtual void OnPostPhysicsTick(TimeSpan elapsed)
		{

		}

		/// <summary>
		/// Must be called each tick. Before 3 s of freezing nothing happens; from 3 s to 5 s the
		/// entity jiggles; at 5 s the ice is removed and particles burst. iceSprite is cleared
		/// first, so the burst uses the normal sprite's size.
		/// </summary>
		public bool TryUnfreeze()
		{
			if (IsFrozen)
			{
				if (Time.Game - frozenTime >= FrozenDuration)
				{
					frozenTime = TimeSpan.Zero;
					iceSprite = null;

					jiggle = StopJiggle(iceSprite, true, "ice-block-break");
					return true;
				}
				else if (Time.Game - frozenTime >= (FrozenDuration - FrozenBreakoutDuration))
				{
					jiggle = Jiggle(jiggle, iceSprite, true, "ice-block-break");
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Breaks the carry link, pushes the entity away from this one by type (shell bounce,
		/// carriable release, or default momentum), and plays the kick pose only when the target is
		/// on the side this entity faces.
		/// </summary>
		protected void KickEntity(Entity ent)
		{
			if (ent.CarriedByEntity == this)
			{
				ent.CarriedByEntity = null;
				CarryingEntity = null;
			}

			Direction directionToObstacle = ent.X > X ? Direction.Right : Direction.Left;

			if (ent is IShellEntity shell)
			{
				shell.ShellState.Bounce(directionToObstacle, true);
			}
			else if (ent is ICarriable caObj)
			{
				caObj.ReleasedBy(this);

				Audio.PlaySound(AssetType.SfxStomp, 1, 1.25);
			}
			else
			{
				ICarriableExtensions.ApplyDefaultKickMomentum(ent, this);

				Audio.PlaySound(AssetType.SfxStomp, 1, 1.25);
			}
			if ((Mirror && ent.X <= this.X) || (!Mirror && ent.X >= X))
			{
				Kicking = true;
			}
			// Immunity with zero timeout, so the kicked entity cannot hurt this one until their
			// hitboxes separate.
			AddImmunity(ent);
		}

		/// <summary>
		/// Sets the link on both sides; KickEntity clears both.
		/// </summary>
		protected void Carry(Entity entity)
		{
			if (entity != null)
			{
				CarryingEntity = entity;
				entity.CarriedByEntity = this;
				IsCrouched = false;
			}
		}

		/// <summary>
		/// An invalid emote clears the current one; either way the frame and freeze timers restart.
		/// </summary>
		public void Emote(EmoteAnim emote)
		{
			if (emote.IsValidEmote)
			{
				this.emote = emote;
				ResetAnimation();
			}
			else
			{
				this.emote = default;
			}
			emoteFreezeTime = TimeSpan.Zero;
			emoteFrame = 0;
		}

		/// <summary>
		/// In the freeze phase the emote ends now; otherwise it keeps playing with its freeze
		/// removed.
		/// </summary>
		public void StopEmoting()
		{
			if (emoteFreezeTime > TimeSpan.Zero)
			{
				if (emote.ResetAnimWhenDone)
				{
					animState.Reset();
				}

				emote = default;
			}
			else
			{
				emote = emote.RemoveFreeze();
			}
		}

		/// <summary>
		/// Determines the AnimationSpeed based on the entity's
		/// current state, then calculates the animation frame for Draw.
		/// </summary>
		public virtual void Animate()
		{
			// At 60 updates per second, a high-framerate sprite with all scalars at 1 advances
			// 1/60 × 10 × 1.25, about 0.21 frames per update.
			double animSpeed = Sprite != null && Sprite.IsHighFramerate ? 1.25 : 1;

			if (this is IMeleeAttacker melee)
			{
				if (melee.MeleeAttack.Active)
				{
					animSpeed *= melee.MeleeAttack.AnimSpeed;
				}
			}

			frame += (SpeedScalar * Time.GameElapsed.TotalSeconds * 10 * animSpeed) * this.animSpeed;
		}

		/// <summary>
		/// A press sets jumpingThisFrame to 1 and starts the buffer window; a held input sets 2 and
		/// starts nothing.
		/// </summary>
		public virtual void Jump(bool held = false, JumpStyle style = JumpStyle.Default)
		{
			jumpInputStyle = style;
			jumpingThisFrame = held ? 2 : 1;
			if (jumpingThisFrame == 1)
			{
				jumpBufferTimeout = Time.Game + JumpBufferTime;
			}
		}

		public virtual void Special(bool held)
		{

		}

		protected virtual void OnJump()
		{

		}

		/// <summary>
		/// Tries entering something below first and returns true only when that succeeds; a crouch
		/// is only recorded on the ground, while not carrying, and when the sprite can crouch.
		/// </summary>
		public virtual bool Crouch(bool held)
		{
			if (Enter(InputDirection.Down, held))
			{
				return true;
			}

			if (!OnGround && JumpStyle == JumpStyle.Spin)
				return false;

			if (CanCrouch && !Carrying && OnGround)
			{
				crouchInput = true;
			}
			return false;
		}

		/// <summary>
		/// Up and Down only set UpDownDir and return without touching lastMoveDir; None clears
		/// MoveDir but keeps the last facing.
		/// </summary>
		public virtual void Move(InputDirection dir)
		{
			if (dir == InputDirection.Right)
			{
				MoveDir = 1;
				lastMoveDir = MoveDir;
			}
			else if (dir == InputDirection.Left)
			{
				MoveDir = -1;
				lastMoveDir = MoveDir;
			}
			else if (dir == InputDirection.Up)
			{
				UpDownDir = -1;
				return;
			}
			else if (dir == InputDirection.Down)
			{
				UpDownDir = 1;
				return;
			}
			else if (dir == InputDirection.None)
			{
				MoveDir = 0;
			}
		}

		public virtual bool Enter(bool held)
		{
			return Enter(InputDirection.Up, held);
		}

		/// <summary>
		/// Scans every map entity; the first enterable that accepts and then completes the entry
		/// wins.
		/// </summary>
		protected bool Enter(InputDirection dir, bool held)
		{
			foreach (Entity ent in Map.Entities)
			{
				if (ent is IEnterable enterable &&
					enterable.TryEnter(this, dir, held))
				{
					if (enterable.Enter(this))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// If a jump was pressed within the buffer window and input arrived this frame, the jump is
		/// re-issued as a fresh press so Update performs it right after landing.
		/// </summary>
		public virtual void Land()
		{
			jumpStyle = JumpStyle.Default;
			Jumping = false;
			JumpInputHeld = false;

			if (AI != null)
			{
				AI.OnLand();
			}

			if (Time.Game <= jumpBufferTimeout && jumpingThisFrame > 0)
			{
				Jump(false, jumpInputStyle);
			}
		}

		/// <summary>
		/// An entity at exactly the same X leaves the facing unchanged.
		/// </summary>
		public void Face(Entity ent)
		{
			if (ent == null)
				return;

			if (ent.X < X)
			{
				Face(Direction.Left);
			}
			else if (ent.X > X)
			{
				Face(Direction.Right);
			}
		}

		public void Face(Direction dir)
		{
			if (dir == Direction.Left)
			{
				Mirror = true;
			}
			else if (dir == Direction.Right)
			{
				Mirror = false;
			}
			// Keeps lastMoveDir in step so Update's facing override does not undo the turn.
			lastMoveDir = Mirror ? -1 : 1;
		}

		/// <summary>
		/// Straight Up and Bottom face right; None and any other octant leave the facing as is.
		/// </summary>
		public void Face(RelativeOctant octant)
		{
			switch (octant)
			{
				case RelativeOctant.Left:
				case RelativeOctant.UpLeft:
				case RelativeOctant.BottomLeft:
					Face(Direction.Left);
					break;

				case RelativeOctant.UpRight:
				case RelativeOctant.Right:
				case RelativeOctant.BottomRight:
				case RelativeOctant.Up:
				case RelativeOctant.Bottom:
					Face(Direction.Right);
					break;
			}
		}
		/// <summary>
		/// Only a hostile stomper can kill with the default stomp effects; anything else has no
		/// effect.
		/// </summary>
		public virtual StompResult Stomped(StompEventInfo eventInfo)
		{
			if (IsHostileTo(eventInfo.Stomper, this) &&
				CanBeKilled)
			{
				return eventInfo.DefaultEnemyStompResult().ApplyDefaultEffects(this);
			}
			return StompResult.None;
		}

		public void Die()
		{
			Die(false);
		}

		/// <summary>
		/// A fading death freezes the entity in place; otherwise it hops up at -0.05 and falls
		/// under normal gravity. The AI is removed in both cases.
		/// </summary>
		public virtual void Die(bool fade)
		{
			if (this is IShellEntity shell)
				shell.ShellState.Died();

			Dying = true;

			PreserveSpeed = false;

			SetAI(null);

			if (this is IMeleeAttacker melee)
				MeleeBase.CancelMeleeAttack(melee);

			if (fade)
			{
				deathFade = true;
				SpeedY = 0;
				GravityScalar = 0;
			}
			else
			{
				ApplyDeathPhysics = true;
				SpeedY = -.05;
				SpeedX = 0;
				GravityScalar = 1;
			}
		}

		public virtual AssetType GetExplosionParticleType()
		{
			if (Sprite == null || Sprite.SizeY <= 1)
				return AssetType.ParticleStompPoofSmall;

			return AssetType.ParticleStompPoofLarge;
		}

		public void Run()
		{
			Running = true;
		}

		public void Pickup(bool isHeld)
		{
			pickupInput = true;
		}

		/// <summary>
		/// Each component is the speed divided by the maximum acceleration, clamped to 0..1.
		/// </summary>
		public virtual Vector2 GetCameraSpeedScalar()
		{
			return new Vector2(
				Calc.Clamp(Math.Abs(SpeedX) / Physics.GetMaxAccel(this, RunSpeedScalar), 0, 1),
				Calc.Clamp(Math.Abs(SpeedY) / Physics.GetMaxAccel(this, 0.65), 0, 1));
		}

		public virtual double GetRunScalar(bool upDown = false)
		{
			if (!Running)
			{
				return 1;
			}
			else if (upDown)
			{
				return UpDownRunSpeedScalar;
			}
			else
			{
				return RunSpeedScalar;
			}
		}

		public void Flip()
		{
			Mirror = !Mirror;
			SpeedX = 0;
			lastMoveDir = Mirror ? -1 : 1;
		}

		/// <summary>
		/// Advanced mode shows the shoot frame for PlayerShootDuration from its start; otherwise it
		/// ends when the shoot animation loops. A sprite without shoot frames cancels shooting at
		/// once.
		/// </summary>
		protected bool GetShootTex(out ISpriteFrame tex)
		{
			if (!Shooting || Sprite == null || !Sprite.HasShoot)
			{
				Shooting = false;
				tex = null;
				return false;
			}

			if (HasAdvancedShootAnim)
			{
				if (playerShootTime + PlayerShootDuration < Time.Game)
				{
					Shooting = false;
					tex = null;
					return false;
				}
				else
				{
					tex = Sprite.GetShoot(animState, Carrying);
					return true;
				}
			}

			tex = Sprite.GetShoot(animState, Carrying);
			if (animState.HasAnimLooped)
			{
				shooting = false;
				tex = null;
				return false;
			}
			return true;
		}

		protected bool GetKickTex(out ISpriteFrame tex)
		{
			// During a spin jump the kick sprite is skipped without clearing Kicking.
			bool canBypassKickSprite = Jumping && JumpStyle == JumpStyle.Spin;

			if (!Kicking || Sprite == null || !Sprite.HasKick || canBypassKickSprite)
			{
				tex = null;
				return false;
			}

			tex = Sprite.GetKick(animState, Carrying);
			if (animState.HasAnimLooped)
			{
				Kicking = false;
				tex = null;
				return false;
			}
			return true;
		}

		protected virtual bool GetEmoteTex(out ISpriteFrame tex)
		{
			return GetEmoteTex(out tex, Time.GameElapsed);
		}

		/// <summary>
		/// The emote's own frame counter drives animState. After the emote loops, or while it is
		/// frozen, the frame is pinned at -0.1 with animation events suppressed.
		/// </summary>
		protected bool GetEmoteTex(out ISpriteFrame tex, TimeSpan elapsed)
		{
			if (!emote.IsValidEmote)
			{
				tex = null;
				emote = default;
				return false;
			}

			emoteFrame += 10 * elapsed.TotalSeconds * emote.AnimSpeed;

			if (emoteFreezeTime > TimeSpan.Zero)
			{
				using (animState.ChangeAllowEvents(false))
				{
					animState.Frame = -0.1;
					tex = Sprite.GetEmote(animState, Carrying, emote.Index);
				}
			}
			else
			{
				animState.Frame = emoteFrame;
				tex = Sprite.GetEmote(animState, Carrying, emote.Index);
				if (animState.HasAnimLooped)
				{
					using (animState.ChangeAllowEvents(false))
					{
						animState.Frame = -0.1;
						tex = Sprite.GetEmote(animState, Carrying, emote.Index);
					}
				}
			}

			// Freeze time builds up only after a loop; once it reaches emote.Freeze the emote
			// restarts if looping, otherwise it ends. A negative Freeze holds indefinitely.
			if (animState.HasAnimLooped)
			{
				emoteFreezeTime += elapsed;

				if (emote.Freeze >= TimeSpan.Zero && emoteFreezeTime >= emote.Freeze)
				{
					if (emote.ResetAnimWhenDone)
						animState.Reset();

					if (emote.Loop)
					{
						Emote(emote);
					}
					else
					{
						emote = default;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Apex takes priority over rising and falling; each has a sprinting variant. Spin jumps
		/// use a single spinning animation.
		/// </summary>
		protected virtual ISpriteFrame GetJumpFrame()
		{
			ISpriteFrame tex;
			switch (JumpStyle)
			{
				case JumpStyle.Spin:
					tex = Sprite.GetSpinning(animState, Carrying);
					break;

				case JumpStyle.Default:
				default:
					if (Sprite.HasApex && IsApex(SpeedY))
					{
						if (Sprinting)
						{
							tex = Sprite.GetSprintingApex(animState, Carrying);
						}
						else
						{
							tex = Sprite.GetApex(animState, Carrying);
						}
					}
					else if (SpeedY < 0)
					{
						if (Sprinting)
						{
							tex = Sprite.GetSprintingJump(animState, Carrying);
						}
						else
						{
							tex = Sprite.GetJumping(animState, Carrying);
						}
					}
					else
					{
						if (Sprinting)
						{
							tex = Sprite.GetSprintingFall(animState, Carrying);
						}
						else
						{
							tex = Sprite.GetFalling(animState, Carrying);
						}
					}
					break;
			}
			return tex;
		}

		protected virtual bool GetButtSlide(out ISpriteFrame tex)
		{
			tex = null;
			return false;
		}

		protected virtual IVehicle GetVehicle()
		{
			return null;
		}

		protected virtual bool GetDyingTex(out ISpriteFrame tex)
		{
			tex = Sprite.GetDying(animState, Carrying);
			return true;
		}

		/// <summary>
		/// Priority: melee frame, animation override, AI-supplied frame, dying, emote, wall slide,
		/// shooting, butt slide, crouch, kick, then movement-based states.
		/// </summary>
		protected virtual ISpriteFrame GetTex()
		{
			if (this is IMeleeAttacker melee)
			{
				ISpriteFrame testTex = MeleeBase.GetMeleeFrame(melee);
				if (testTex != null)
					return testTex;
			}

			ISpriteFrame tex;
			if (AnimOverride != AnimType.None)
			{
				tex = Sprite.GetAnimByType(AnimOverride, animState, false);
			}
			// If an AI exists, use their animation handling
			// and ignore the rest.
			else if (AI != null && (tex = AI.GetTex(animState, Carrying)) != null)
			{

			}
			else if (Dying && GetDyingTex(out tex))
			{

			}
			else if (GetEmoteTex(out tex))
			{

			}
			else if (WallSliding && Sprite.HasWallSlide)
			{
				tex = Sprite.GetWallSlide(animState, Carrying);
			}
			else
			{
				if (GetShootTex(out tex))
				{

				}
				else if (GetButtSlide(out tex))
				{

				}
				else if (IsCrouched && !(InLiquid && this is Player p && p.AdvanceSwimPhysics && !OnGround))
				{
					tex = Sprite.GetCrouching(animState, Carrying);
				}
				else if (GetKickTex(out tex))
				{

				}
				else
				{
					IVehicle vehicle = GetVehicle();
					bool hideCharacterInVehicle = vehicle != null && vehicle.RenderPlayerStationary;

					// With advanced swim physics off the ground, float near apex (with a wider
					// 0.125 threshold), swim when rising, and sink otherwise.
					if (InLiquid && this is Player swimPlayer && !hideCharacterInVehicle && swimPlayer.AdvanceSwimPhysics && !OnGround)
					{
						if (Sprite.HasFloat && IsApex(SpeedY, .125))
						{
							tex = Sprite.GetFloating(animState, Carrying);
						}
						else if (SpeedY < 0)
						{
							tex = Sprite.GetSwimming(animState, Carrying);
						}
						else
						{
							tex = Sprite.GetSinking(animState, Carrying);
						}
					}
					else if (Jumping || (!OnGround && SpeedY > 0) || (!OnGround && InLiquid))
					{
						if (!Flying)
						{
							// The swim stroke animation plays once, then Swimming clears and the
							// sinking frame takes over.
							if (InLiquid && Swimming)
							{
								if (animState.HasAnimLooped)
								{
									Swimming = false;
								}
								else
								{
									return Sprite.GetSwimming(animState, Carrying);
								}
							}

							if (InLiquid)
								return Sprite.GetSinking(animState, Carrying);

							tex = GetJumpFrame();
						}
						else if (Moving && !hideCharacterInVehicle)
						{
							if (Skidding)
							{
								tex = Sprite.GetSkidding(animState, Carrying);
							}
							else if (Sprinting)
							{
								tex = GetSprinting();
							}
							else
							{
								tex = Sprite.GetMoving(animState, Carrying);
							}
						}
						else
						{
							tex = GetIdle();
						}
					}
					else if (Moving && !hideCharacterInVehicle)
					{
						if (Skidding)
						{
							tex = Sprite.GetSkidding(animState, Carrying);
						}
						else if (Sprinting)
						{
							tex = GetSprinting();
						}
						else
						{
							tex = Sprite.GetMoving(animState, Carrying);
						}
					}
					else
					{
						tex = GetIdle();
					}
				}
			}

			return tex;
		}

		/// <summary>
		/// Only players use idle: the frame keeps counting, and on passing nextIdle it restarts at
		/// -4, so the idle animation plays while the frame is negative, about 0.4 s at the base
		/// rate of 10 frames per second.
		/// </summary>
		protected virtual ISpriteFrame GetIdle()
		{
			if (this is Player)
			{
				if (frame > nextIdle)
				{
					frame = -4;
					nextIdle = idleRandom.Next(45, 180);
					return Sprite.GetIdle(animState, Carrying);
				}
				else if (frame < 0)
				{
					return Sprite.GetIdle(animState, Carrying);
				}
				else
				{
					return Sprite.GetStanding(animState, Carrying);
				}
			}
			else
			{
				return Sprite.GetStanding(animState, Carrying);
			}
		}

		protected virtual ISpriteFrame GetSprinting()
		{
			return Sprite.GetSprinting(animState, Carrying);
		}

		protected virtual Color GetEntityColor(Palette pal, double alpha)
		{
			return pal.ToColor(alpha);
		}

		/// <summary>
		/// A hash-derived offset between -1 and 1 so frozen entities do not animate in lockstep.
		/// </summary>
		private double GetRandomFrozenTimeOffset()
		{
			const long intermediateNumber = 1000000000L;
			return (double)(GetHashCode() % intermediateNumber) / (double)intermediateNumber;
		}

		/// <summary>
		/// Invulnerable entities flicker in real time, but never during a mode transition.
		/// </summary>
		public double GetRenderAlpha()
		{
			double renderAlpha = Invulnerable ? Flicker(Time.Real) : 1;

			if (Core.CurrentMode != null && Core.CurrentMode.Transition != null && Core.CurrentMode.Transition.Transitioning)
			{
				renderAlpha = 1.0;
			}

			return Alpha * renderAlpha;
		}

		public Palette GetRenderPal()
		{
			if (IsFrozen)
			{
				return Palette.DefaultPalette;
			}

			return Pal;
		}

		/// <summary>
		/// Shared by every frozen entity; its frame is set immediately before each use.
		/// </summary>
		static AnimState frozenAnim = new AnimState();

		public virtual void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
		{
			MeleeBase.MirrorOverride mirrorOverride = default(MeleeBase.MirrorOverride);
			if (this is IMeleeAttacker melee)
			{
				mirrorOverride = MeleeBase.MeleeMirrorOverride(melee);
			}

			// The melee mirror override is disposed when rendering ends.
			using (mirrorOverride)
			{
				ISprite testSprite = iceSprite ?? Sprite;

				if (testSprite != null)
				{
					ISpriteFrame tex;

					if (IsFrozen)
					{
						AnimState.EventsChanger aec = default(AnimState.EventsChanger);

						// In the breakout phase the ice frame is pinned and events suppressed;
						// before that it animates with time since freezing plus the per-entity
						// offset.
						if ((Time.Game - frozenTime) >= (FrozenDuration - FrozenBreakoutDuration))
						{
							frozenAnim.Frame = -.0001;
							aec = frozenAnim.ChangeAllowEvents(false);
						}
						else
						{
							frozenAnim.Frame = ((Time.Game - frozenTime).TotalSeconds + GetRandomFrozenTimeOffset()) * 10;
						}

						using (aec)
						{
							tex = testSprite.GetIdle(frozenAnim, false);
						}
					}
					else
					{
						// Clears the jiggle offset once the entity is no longer frozen, keeping
						// ticks and index.
						jiggle = new JiggleInfo(jiggle.Ticks, Vector2.Zero, jiggle.Index);
						tex = GetTex();
					}

					Palette pal = GetRenderPal();
					double alpha = GetRenderAlpha();

					Color color = GetEntityColor(pal, alpha);

					if (Dead)
						return;

					if (Visible && tex != null)
					{
						SpriteEffects effects = (Mirror && testSprite.CanMirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None) |
							(Flipped ? SpriteEffects.FlipVertically : SpriteEffects.None);

						float depthTop = 0;
						float depthBottom = 0;
						// In top-down maps the frame must be a PackedFrame; its visible region is
						// converted from pixels to tiles (divided by 16) and then to draw depths.
						if (Map != null && Map.Parent.Topdown)
						{
							var frame = ((RalsaFen.Sprites.PackedFrame)tex).Frame;

							var logicalOffset = tex.Height - frame.Offset.Y;
							var logicalEnd = logicalOffset - frame.Region.Height;

							depthTop = Core.WorldHeightToDepth(Z - Y + (logicalOffset / 16d));
							depthBottom = Core.WorldHeightToDepth(Z - Y + (logicalEnd / 16d));
						}

						// Draws the frame with its bottom centre at the floored position.
						RenderFrame(batch, pos.Floor() - new Vector2(tex.Width / 2, tex.Height) + RenderOffset + jiggle.Offset, tex, color, effects, depthTop, depthBottom, pal, alpha);
					}
				}
			}
		}

		protected virtual void RenderFrame(SpriteBatch batch, Vector2 pos, ISpriteFrame frame, Color color, SpriteEffects spriteEffects, float depthTop, float depthBottom, Palette pal, double alpha)
		{
			ISpriteFrameExtensions.Draw(batch, frame, pos, color, spriteEffects, depthTop, depthBottom);

			// The mirror floor is cleared while drawing and restored afterward.
			if (Map != null && Sprite != null && Map.MirrorFloor != null)
			{
				double? mirrorFloor = Map.MirrorFloor;
				Map.MirrorFloor = null;

				if (Core.CurrentMode is Game game)
				{
					Vector2 floor = game.Renderer.GetRenderPosition(0, mirrorFloor.Value);

					// Reflects the frame below the floor line; for example, with top 100, height
					// 16 and floor 120, the bottom is at 116 and the reflection starts at 124. It
					// is drawn at quarter alpha and flipped vertically.
					Vector2 offset = new Vector2(pos.X, pos.Y + ((floor.Y - (pos.Y + frame.Height)) * 2) + frame.Height);
					Color behindColor = GetEntityColor(pal, alpha * .25);

					if (offset.Y >= floor.Y)
					{
						spriteEffects ^= SpriteEffects.FlipVertically;
						ISpriteFrameExtensions.Draw(batch, frame, offset, behindColor, spriteEffects, depthTop, depthBottom);
					}
				}

				Map.MirrorFloor = mirrorFloor;
			}
		}

		/// <summary>
		/// Converts tile-space collision rectangles to screen space for debug drawing.
		/// </summary>
		public virtual void RenderCollisionBoxes(SpriteBatch batch, GameRenderer renderer)
		{
			if ((iceSprite ?? Sprite) != null)
			{
				if (Dead)
					return;
				GetCollisionInfo(out Rectangle volume, out RectangleF collisionH, out RectangleF collisionV, out RectangleF colVTop, out RectangleF colVBottom);

				Vector2 tl = renderer.GetRenderPosition(collisionH.Left, collisionH.Top);
				Vector2 br = renderer.GetRenderPosition(collisionH.Right, collisionH.Bottom);
				collisionH = RectangleF.FromLTRB(tl.X, tl.Y, br.X, br.Y);

				Vector2 tl2 = renderer.GetRenderPosition(collisionV.Left, collisionV.Top);
				Vector2 br2 = renderer.GetRenderPosition(collisionV.Right, collisionV.Bottom);
				collisionV = RectangleF.FromLTRB(tl2.X, tl2.Y, br2.X, br2.Y);

				batch.DrawRectangle(collisionH, Color.Yellow * .75);
				batch.DrawRectangle(collisionV, Color.Yellow * .75);
			}
		}

		public virtual void RenderHitboxes(SpriteBatch batch, GameRenderer renderer)
		{
			if ((iceSprite ?? Sprite) != null)
			{
				if (Dead)
					return;
				Rectangle hb = GetHitbox();

				// Hitboxes are in pixels, so they are divided by 16 before conversion to screen
				// space.
				Vector2 tl = renderer.GetRenderPosition(hb.Left / 16d, hb.Top / 16d);
				Vector2 br = renderer.GetRenderPosition(hb.Right / 16d, hb.Bottom / 16d);
				RectangleF renHb = RectangleF.FromLTRB(tl.X, tl.Y, br.X, br.Y);

				batch.DrawRectangle(renHb, Color.CornflowerBlue * .75);
			}

			// Drawn even when the entity has no sprite.
			if (this is IMeleeAttacker melee)
			{
				Rectangle hurtbox = melee.MeleeAttack.TranslateHurtbox(Position);

				Vector2 tl = renderer.GetRenderPosition(hurtbox.Left / 16d, hurtbox.Top / 16d);
				Vector2 br = renderer.GetRenderPosition(hurtbox.Right / 16d, hurtbox.Bottom / 16d);
				RectangleF renHb = RectangleF.FromLTRB(tl.X, tl.Y, br.X, br.Y);

				batch.DrawRectangle(renHb, Color.CornflowerBlue * .75);
			}
		}


		public virtual RectangleF GetPhysicsVolume(Entity physicsTarget)
		{
			double w = Sprite == null ? 1 : Sprite.SizeX;
			double h = Sprite == null ? 1 : Sprite.SizeY;

			// Frozen 1×1 and 1×2 entities grow to the size of their ice block, for example 1.5 ×
			// 1.375 tiles for 1×1.
			if (IsFrozen)
			{
				if (w == 1 && h == 1)
				{
					w = 1.5;
					h = 1.375;
				}
				else if (w == 1 && h == 2)
				{
					w = 1.625;
					h = 1.875;
				}
			}

			return new RectangleF(X - w / 2, Y - h, w, h);
		}

		/// <summary>
		/// Returns a pixel rectangle. Projectiles use their own centred size. Other entities shrink
		/// the sprite: a 1×1 sprite gives 0.625 × 0.5 tiles with the bottom at Y.
		/// </summary>
		public virtual Rectangle GetHitbox()
		{
			if (this is IProjectile projectile)
			{
				Size projectileSize = projectile.HitboxSizePixels;
				Vector2 graphicalCenter = projectile.GetGraphicalCenter(Position, true);
				return new Rectangle(
					Calc.Floor(graphicalCenter.X - projectileSize.Width * .5),
					Calc.Floor(graphicalCenter.Y - projectileSize.Height * .5),
					projectileSize.Width,
					projectileSize.Height);
			}

			double sprW = Sprite != null ? Sprite.SizeX : 1;
			double sprH = Sprite != null ? Sprite.SizeY : 1;

			bool crouch = IsCrouched;

			if (this is IShellEntity shell)
			{
				if (shell.ShellState != null && shell.ShellState.InShell)
				{
					crouch = true;
				}
			}

			// Crouching halves sprites taller than 1 tile; a 1-tile sprite loses 0.25.
			if (crouch)
			{
				if (sprH > 1)
				{
					sprH /= 2;
				}
				else
				{
					sprH -= .25;
				}
			}

			sprH -= .25 * sprH;
			double sprW2 = sprW - .375;
			double sprH2 = sprH - .25;

			return Rectangle.FromLTRB(
				Calc.Floor((X - sprW2 / 2) * Core.TileSize), Calc.Floor((Y - sprH2) * Core.TileSize),
				Calc.Floor((X + sprW2 / 2) * Core.TileSize), Calc.Floor((Y) * Core.TileSize)
			);
		}

		public void GetCollisionInfo(out Rectangle volume, out RectangleF collisionH, out RectangleF collisionV)
		{
			GetCollisionInfo(out volume, out collisionH, out collisionV, out _, out _);
		}

		protected virtual bool ShouldUseGroundCollisionBox()
		{
			return OnGround;
		}

		/// <summary>
		/// volume is the whole-tile box covering the sprite. collisionH is a thin band for side
		/// contacts, and collisionV is a narrower full-height box for floors and ceilings. For a
		/// 1×1 sprite on the ground with the default style, collisionH spans Y-0.71875 to Y-0.53125
		/// with width 0.75, and collisionV is 0.375 wide and 0.875 tall.
		/// </summary>
		public void GetCollisionInfo(out Rectangle volume, out RectangleF collisionH, out RectangleF collisionV, out RectangleF colVTop, out RectangleF colVBottom)
		{
			int sprW = Sprite != null ? Sprite.SizeX : 1;
			int sprH = Sprite != null ? Sprite.SizeY : 1;

			double cW = sprW;
			double cH = sprH;

			bool crouch = IsCrouched;

			if (this is IShellEntity shell)
			{
				if (shell.ShellState != null && shell.ShellState.InShell)
				{
					crouch = true;
				}
			}

			if (crouch)
			{
				cH /= 2;
				// Integer halving with a floor of 1; it only affects the extraOffset choice below.
				sprH = Math.Max(1, sprH / 2);
			}

			volume = Rectangle.FromLTRB(
				Calc.Floor(X - cW / 2), Calc.Floor(Y - cH),
				Calc.Ceiling(X + cW / 2), Calc.Ceiling(Y)
			);
			if (collisionStyle == CollisionBoxStyle.Default)
			{
				if (cH > 1)
					cH -= .375 * cH;
				else
					cH = .875 * cH;

				double cH2 = cH - 0.5;

				double cW2 = cW - 0.25;
				// Give it a little extra space in case of clipping issues.

				double extraOffset;
				if (ShouldUseGroundCollisionBox())
				{
					extraOffset = .1875;
					if (sprH > 1)
					{
						extraOffset += .125;
					}
				}
				else if (sprH > 1)
				{
					extraOffset = .0625;
				}
				else
				{
					extraOffset = 0;
				}

				cH2 -= extraOffset;

				collisionH = RectangleF.FromLTRB(X - cW2 / 2, Y - cH + (cH - cH2) / 2 - extraOffset,
					X + cW2 / 2, Y - (cH - cH2) / 2 - extraOffset);

				double cW3 = cW - 0.625;
				double cH3 = cH;
				collisionV = RectangleF.FromLTRB(X - cW3 / 2, Y - cH3,
					X + cW3 / 2, Y);
			}
			else
			{
				// Player is ellipse
				double cW2 = cW / 2;
				double cH2 = (cH / 2) - 0.25;
				collisionH = RectangleF.FromLTRB(X - cW2 / 2, Y - cH + ((cH - cH2) / 2),
					X + cW2 / 2, Y - ((cH - cH2) / 2));

				double cW3 = (cW / 2) - .25;
				double cH3 = (cH / 2);
				collisionV = RectangleF.FromLTRB(X - cW3 / 2, Y - cH3,
					X + cW3 / 2, Y);
			}

			// The vertical box is split at the centre line of the horizontal band into top and
			// bottom halves.
			colVTop = RectangleF.FromLTRB(collisionV.Left, collisionV.Top, collisionV.Right, collisionH.Center.Y);
			colVBottom = RectangleF.FromLTRB(collisionV.Left, collisionH.Center.Y, collisionV.Right, collisionV.Bottom);
		}

		public virtual MeleeDamageResult OnTakeMeleeDamage(Entity source)
		{
			return MeleeDamageResult.ApplyDefault;
		}
		public virtual ProjectileDamageResult OnTakeProjectileDamage(Entity source)
		{
			return ProjectileDamageResult.ApplyDefault;
		}
		public virtual SuperDamageResult OnTakeSuperDamage(Entity source)
		{
			return SuperDamageResult.ApplyDefault;
		}

		public void SetSprite(ISprite sprite)
		{
			this.sprite = sprite;
		}

		public virtual void ResetAnimation()
		{
			if (!Kicking && !Shooting)
			{
				if (this is IMeleeAttacker melee && melee.MeleeAttack.Active)
					return;

				animState.Reset();
			}
		}

		/// <summary>
		/// Only extends the deadline; an earlier time is rejected.
		/// </summary>
		public bool TrySetCoyoteTimeout(TimeSpan time)
		{
			if (time < coyoteTimeout)
				return false;

			coyoteTimeout = time;
			return true;
		}

		/// <summary>
		/// The slip flag changes only while grounded; SlipPhysics ignores it in the air.
		/// </summary>
		public void Ground(bool onGround, bool slippery = false)
		{
			this.onGround = onGround;

			if (this.onGround)
			{
				TrySetCoyoteTimeout(Time.Game + CoyoteTime);
				SlipPhysics = slippery;
			}
		}

		public bool IsOnPlatform(TileInfo tile, RectangleF tileRect, RectangleF colV)
		{
			if (!tile.IsPlatform)
				return false;

			const double TestMargin = 1 / 16d;
			// A foot band from 1/16 tile above to 2/16 below the bottom of the vertical box.
			RectangleF footTest = RectangleF.FromLTRB(colV.Left, colV.Bottom - TestMargin, colV.Right, colV.Bottom + TestMargin * 2);

			return tileRect.Intersects(footTest);
		}

		public static Vector2 PositionFromArea(RectangleF area)
		{
			return new Vector2(area.Left + (area.Width / 2), area.Bottom);
		}

		/// <summary>
		/// X goes to the tile centre and Y is rounded; for example, (3.7, 5.4) becomes (3.5, 5).
		/// </summary>
		public static Vector2 SnapPositionToTile(Vector2 pos)
		{
			return new Vector2(Calc.Floor(pos.X) + .5, Calc.Round(pos.Y));
		}

		public Entity Clone()
		{
			Entity clone;

			// Respawn copies are always made from the first source, so copies of copies do not
			// chain.
			if (this.Respawns)
			{
				var cloneFrom = RespawnsFrom ?? this;
				clone = cloneFrom._Clone();
				clone.RespawnsFrom = cloneFrom;
				clone.Respawns = this.Respawns;
			}
			else
			{
				clone = this._Clone();
			}

			clone.Name = Name;
			return clone;
		}

		/// <summary>
		/// Null when the data has no numeric "respawnAfter" in seconds.
		/// </summary>
		public TimeSpan? GetRespawnTime()
		{
			if (data.IsObject && data.ContainsKey("respawnAfter"))
			{
				if (data["respawnAfter"].IsNumber)
				{
					double seconds = data["respawnAfter"];
					return TimeSpan.FromSeconds(seconds);
				}
			}

			return null;
		}

		#region Lighting

		/// <summary>
		/// Rebuilds the shared light list, then marks each entity that can be lit and is inside any
		/// light.
		/// </summary>
		public static void UpdateLightingState(List<Entity> entities)
		{
			if (lights == null)
			{
				lights = new List<Entity>();
			}
			else
			{
				lights.Clear();
			}

			foreach (Entity ent in entities)
			{
				if (ent.IsLight)
				{
					lights.Add(ent);
				}
			}

			foreach (Entity ent in entities)
			{
				ent.IsLit = false;

				if (!ent.CanBeLit)
				{
					continue;
				}

				foreach (Entity light in lights)
				{
					if (IsWithinLight(light, ent))
					{
						ent.IsLit = true;
					}
				}
			}
		}

		private static List<Entity> lights;
		/// <summary>
		/// A light source inside another light counts as lit. Otherwise, a quick rectangle test
		/// runs first, then the ellipse test, with both positions taken at half sprite height.
		/// </summary>
		public static bool IsWithinLight(Entity light, Entity ent)
		{
			if (light == null || ent == null)
			{
				return false;
			}

			if (!light.IsLight)
			{
				return false;
			}

			if (ent.IsLight)
			{
				return true;
			}

			Vector2 entPos = ent.Sprite != null ? new Vector2(ent.X, ent.Y - ent.Sprite.SizeY / 2d) : new Vector2(ent.X, ent.Y);
			Vector2 lightPos = light.Sprite != null ? new Vector2(light.X, light.Y - light.Sprite.SizeY / 2d) : new Vector2(light.X, light.Y);

			RectangleF lightVolume = new RectangleF(
				lightPos.X - light.LightWidth / 2d,
				lightPos.Y - light.LightHeight / 2d,
				light.LightWidth,
				light.LightHeight);

			if (!lightVolume.Contains(entPos))
			{
				return false;
			}
			return IsWithinLight(lightPos, light.LightSize, entPos);
		}

		/// <summary>
		/// Ellipse test; with a 6×6 light, an offset of (2, 2) gives 4/9 + 4/9, about 0.89, so the
		/// point is lit.
		/// </summary>
		public static bool IsWithinLight(Vector2 lightPos, SizeF lightSize, Vector2 position)
		{
			return ((Math.Pow(position.X - lightPos.X, 2) / Math.Pow(lightSize.Width / 2, 2))
					+ (Math.Pow(position.Y - lightPos.Y, 2) / Math.Pow(lightSize.Height / 2, 2))) <= 1;
		}

		#endregion Lighting

		public static bool IsApex(double speedY, double thresholdScalar = 1.0)
		{
			return Math.Abs(speedY) < ApexSpeedThreshold * thresholdScalar;
		}
		/// <summary>
		/// Targets grounded entities whose feet are within 0.1 of the rectangle top and whose X
		/// lies within its width extended by 0.125. Hostile living ones take the bounce effect, and
		/// the ref flag makes the sound play at most once per caller.
		/// </summary>
		public static void BonkFromBelow(MapInstance map, RectangleF rect, Entity source, ref bool playStompSound)
		{
			if (map == null)
				return;

			if (rect.Width <= 0 || rect.Height <= 0)
				return;

			if (source == null)
				return;

			for (int i = 0; i < map.Entities.Count; ++i)
			{
				Entity ent = map.Entities[i];

				if (!ent.OnGround)
					continue;

				if (Math.Abs(ent.Y - rect.Top) >= .1)
					continue;

				if (ent.X < rect.Left - .125 || ent.X >= rect.Right + .125)
					continue;

				if (IsHostileTo(source, ent))
				{
					if (!ent.Dead &&
						!ent.Dying &&
						!ent.ImmuneToBelowBonks)
					{
						StompResult.Bounce.ApplyDefaultEffects(ent);
						if (playStompSound)
						{
							playStompSound = false;
							Audio.PlaySound(AssetType.SfxStomp);
						}
					}
				}

				// Every entity that passes the position checks is pushed up, hostile or not.
				ent.SpeedY = -.075;
			}
		}

		/// <summary>
		/// Oscillates at 15π radians per second, or 5π when flashing is reduced.
		/// </summary>
		public static double Flicker(TimeSpan elapsed)
		{
			return Calc.Wave(elapsed.TotalSeconds * (Core.ReduceFlashing ? 5 : 15) * Math.PI);
		}

		/// <summary>
		/// Works in pixels: the test point is the sprite centre, and half-extents include the
		/// margins plus 16 pixels.
		/// </summary>
		public static bool IsOnScreen(Entity entity, double marginTilesX = 0, double marginTilesY = 0)
		{
			if (!(Core.CurrentMode is Game g) ||
				g.Renderer == null ||
				g.Renderer.Camera == null)
				return false;

			int spriteWidth = entity.Sprite != null ? entity.Sprite.SizeX : 0;
			int spriteHeight = entity.Sprite != null ? entity.Sprite.SizeY : 0;

			int sW = spriteWidth * Core.TileSize + Calc.Ceiling(marginTilesX * 2 * Core.TileSize);
			int sH = spriteHeight * Core.TileSize + Calc.Ceiling(marginTilesY * 2 * Core.TileSize);

			return g.Renderer.Camera.IsOnScreen(entity.Position * Core.TileSize - new Vector2(0, spriteHeight * Core.TileSize / 2d),
				sW / 2d + 16,
				sH / 2d + 16);
		}

		public static bool IsOnScreen(Vector2 pos, double marginTilesX = 0, double marginTilesY = 0)
		{
			if (!(Core.CurrentMode is Game g) ||
				g.Renderer == null ||
				g.Renderer.Camera == null)
				return false;

			int sW = Calc.Ceiling(marginTilesX * 2 * Core.TileSize);
			int sH = Calc.Ceiling(marginTilesY * 2 * Core.TileSize);

			return g.Renderer.Camera.IsOnScreen(pos * Core.TileSize,
				sW / 2d + 16,
				sH / 2d + 16);
		}

		public void PlaySoundIfVisible(AssetType sound, double volume = 1, double pitch = 1)
		{
			if (IsOnScreen(this, RespawnMarginTilesX, RespawnMarginTilesY))
			{
				Audio.PlaySound(sound, volume, pitch);
			}
		}

		public static Vector2 PositionOffSide(Entity entity, double marginTilesX = 0)
		{
			if (!(Core.CurrentMode is Game g) ||
				g.Renderer == null ||
				g.Renderer.Camera == null)
				return entity.Position;

			int spriteWidth = entity.Sprite != null ? entity.Sprite.SizeX : 0;
			int spriteHeight = entity.Sprite != null ? entity.Sprite.SizeY : 0;

			int sW = Calc.Ceiling((spriteWidth + marginTilesX * 2) * Core.TileSize);

			return g.Renderer.Camera.PositionOffSide(entity.Position * Core.TileSize - new Vector2(0, spriteHeight / 2d),
				entity.Mirror,
				sW / 2d + 16) / Core.TileSize;
		}

		public static RelativeOctant GetPlayerOctant(Entity source)
		{
			Entity player = source.Map.GetNearestPlayer(source.X, source.Y, double.MaxValue);
			if (player == null)
			{
				return RelativeOctant.None;
			}
			return GetOctant(source, player);
		}

		public static RelativeOctant GetOctant(Entity source, Entity target)
		{
			if (source == null || target == null)
			{
				return RelativeOctant.None;
			}

			Vector2 targetOffset = target.Sprite == null ? new Vector2(0, -.5) : new Vector2(0, -target.Sprite.SizeY / 2f);
			Vector2 sourceOffset = source.Sprite == null ? new Vector2(0, -.5) : new Vector2(0, -source.Sprite.SizeY / 2f);

			return GetOctant(source.Position + sourceOffset, target.Position + targetOffset);
		}

		public static RelativeOctant GetOctant(Vector2 source, Vector2 target)
		{
			Vector2 direction = target - source;
			direction = direction.Normalize();

			return GetOctant(direction);
		}

		/// <summary>
		/// Measures the angle from straight down (+Y) and splits it into π/4 sectors; for example,
		/// (1, 0) is π/2 from down, which gives Right. A NaN X returns None.
		/// </summary>
		public static RelativeOctant GetOctant(Vector2 vec)
		{
			if (double.IsNaN(vec.X))
				return RelativeOctant.None;

			double angle = VectorMath.AbsAngleBetweenUnit(Vector2.UnitY, vec);
			if (angle < Math.PI / 8)
			{
				return RelativeOctant.Bottom;
			}
			else if (angle < 3 * Math.PI / 8)
			{
				return vec.X > 0 ? RelativeOctant.BottomRight : RelativeOctant.BottomLeft;
			}
			else if (angle < 5 * Math.PI / 8)
			{
				return vec.X > 0 ? RelativeOctant.Right : RelativeOctant.Left;
			}
			else if (angle < 7 * Math.PI / 8)
			{
				return vec.X > 0 ? RelativeOctant.UpRight : RelativeOctant.UpLeft;
			}
			else
			{
				return RelativeOctant.Up;
			}
		}

		/// <summary>
		/// Hostility is only enemy versus non-enemy; two enemies are never hostile to each other.
		/// </summary>
		public static bool IsHostileTo(Entity source, Entity target)
		{
			if (source == null || target == null)
				return false;

			return source.IsEnemy != target.IsEnemy;
		}

		public static bool IsProjectilePassable(Entity ent)
		{
			if (!(ent is IProjectile projectile))
				return false;

			return projectile.IsProjectilePassable;
		}

		public bool Mirror { get; set; }
		/// <summary>
		/// Animation resets before the flag changes, and only when it actually changes.
		/// </summary>
		public bool Kicking { get { return kicking; } set { if (kicking != value) { ResetAnimation(); kicking = value; } } }
		public bool Moving
		{
			get { return moving; }
			set
			{
				if (moving != value)
				{
					moving = value;
					ResetAnimation();
				}
			}
		}
		/// <summary>
		/// In advanced mode the state is the start timestamp; setting true does nothing unless the
		/// sprite has shoot frames.
		/// </summary>
		public bool Shooting
		{
			get
			{
				if (HasAdvancedShootAnim)
					return playerShootTime != TimeSpan.Zero;

				return shooting;
			}
			set
			{
				if (HasAdvancedShootAnim)
				{
					if (value)
					{
						if (Sprite.HasShoot)
							playerShootTime = Time.Game;
					}
					else
					{
						playerShootTime = TimeSpan.Zero;
					}
				}
				else if (shooting != value)
				{
					ResetAnimation();
					shooting = value;
				}
			}
		}
		public bool Jumping
		{
			get { return jumping; }
			set
			{
				if (jumping != value)
				{
					jumping = value;
					ResetAnimation();
				}
			}
		}
		public bool JumpInputHeld
		{
			get;
			protected set;
		}
		/// <summary>
		/// Held jump input gives reduced gravity, which produces variable jump height.
		/// </summary>
		public virtual bool ReducedJumpGravity
		{
			get
			{
				return JumpInputHeld;
			}
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public double SpeedX { get; set; }
		public double SpeedY { get; set; }
		public double SpeedZ { get; set; }

		public int MoveDir { get; protected set; }
		public int UpDownDir { get; protected set; }

		public bool Activated { get; protected set; }
		public bool Running
		{
			get;
			protected set;
		}
		public bool Skidding { get; set; }
		/// <summary>
		/// Sprinting means moving faster than the maximum run acceleration.
		/// </summary>
		public virtual bool Sprinting => Math.Abs(SpeedX) > Physics.GetMaxAccel(this, RunSpeedScalar);
		public bool WasOnGround { get; set; }
		public bool OnGround => onGround;

		public virtual bool ShouldCameraRecenter => OnGround;
		public virtual double CameraRecenterY => Y;

		public bool ApplyPhysics { get; set; }

		public SpeedScalar SpeedScalar { get; set; }
		public double JumpScalar { get; set; }

		public BaseAI AI { get; protected set; }

		public ISprite Sprite { get => sprite; protected set => sprite = value; }

		[Obsolete("Use DrawOrder")]
		public bool DrawUnder { get => DrawOrder == SpriteDrawOrder.UnderBlocks; set => DrawOrder = value ? SpriteDrawOrder.UnderBlocks : SpriteDrawOrder.Default; }

		[Obsolete("Use DrawOrder")]
		public bool DrawOver { get => DrawOrder == SpriteDrawOrder.Foreground; set => DrawOrder = value ? SpriteDrawOrder.Foreground : SpriteDrawOrder.Default; }

		/// <summary>
		/// Reports the default order when none was set.
		/// </summary>
		public SpriteDrawOrder DrawOrder { get => drawOrder ?? default(SpriteDrawOrder); set => drawOrder = value; }

		public Vector2 RenderOffset { get; set; }
		public bool DoNotAutoActivate { get; set; }
		public bool DoNotActivateWhenSpawned { get; set; }
		public bool Dying { get; protected set; }
		public bool Dead { get; set; }
		public bool Invulnerable { get; set; }
		public bool ApplyDeathPhysics { get; set; }

		public MapInstance Map { get; set; }

		public bool CanBeKilled
		{
			get; set;
		}

		public virtual int Points
		{
			get { return 250; }
		}

		public bool DeathAudioPlayed
		{
			get; set;
		}

		public virtual bool IsEnemy
		{
			get { return true; }
		}

		public bool CanMirror { get; set; }
		public double GravityScalar { get; set; }
		public bool CanCollide { get; set; }
		public bool Flipped { get; set; }

		public bool IsLight { get; set; }
		public SizeF LightSize
		{
			get; set;
		}

		public bool IsFrozen => iceSprite != null;

		public double LightWidth
		{
			get => LightSize.Width;
			set => LightSize = new SizeF(value, LightSize.Height);
		}
		public double LightHeight
		{
			get => LightSize.Height;
			set => LightSize = new SizeF(LightSize.Width, value);
		}

		public virtual bool Hidden
		{
			get
			{
				return false;
			}
		}

		public bool Carrying { get { return CarryingEntity != null; } }

		public Entity CarryingEntity { get; set; }
		public Entity CarriedByEntity { get; set; }

		/// <summary>
		/// True only with pickup input this frame while neither carrying nor being carried.
		/// </summary>
		public bool TryPickup { get { return CarryingEntity == null && CarriedByEntity == null && pickupInput; } }

		public Palette Pal { get; set; }

		public Vector2 Position
		{
			get
			{
				return new Vector2(X, Y);
			}
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		public Vector3 Pos3D
		{
			get
			{
				return new Vector3(X, Y, Z);
			}
			set
			{
				X = value.X;
				Y = value.Y;
				Z = value.Z;
			}
		}

		public bool CanBeLit { get; set; }

		public bool IsLit { get; protected set; }
		public JVal ActivationGroup { get; set; }
		public bool IsRemoved { get; set; }
		public bool DeactivateIfNotNearby { get; set; }
		public bool ActivateOnLevelStart { get; set; }

		public bool IsTemporary { get; set; }

		public JumpStyle JumpStyle { get => jumpStyle; protected set => jumpStyle = value; }
		public bool HasAnimLooped { get { return animState.HasAnimLooped; } }

		public bool InLiquid => LiquidEnvironment.Type != LiquidType.None;
		public bool Visible { get; set; }

		public LiquidInfo LiquidEnvironment
		{
			get; set;
		}

		public string ActorName { get; set; }

		public virtual bool HasAdvancedShootAnim
		{
			get
			{
				return false;
			}
		}

		public int ID { get; protected set; }

		public IAnchor Anchor { get; set; }

		public float JumpAnchorXSpeed { get; set; }

		public double Alpha { get; set; }

		public bool CanCrouch { get { return Sprite != null && Sprite.HasCrouch; } }

		/// <summary>
		/// Requires both the crouch input and a sprite that can crouch; setting it writes only the
		/// input.
		/// </summary>
		public bool IsCrouched { get => crouchInput && CanCrouch; set => crouchInput = value; }
		public bool IsEmoting => emote.IsValidEmote;
		public int EmoteIndex => emote.Index;
		public bool IsEmotePermaFrozen => emote.IsValidEmote && emoteFreezeTime > TimeSpan.Zero && emote.IsPermanentFreeze;
		public AnimType AnimOverride { get; set; }

		public double AnimSpeed { get => animSpeed; set => animSpeed = value; }

		public bool HasDropShadow { get; set; }

		/// <summary>
		/// Slipping applies only on the ground and outside liquid.
		/// </summary>
		public virtual bool SlipPhysics
		{
			get
			{
				return slipping && onGround && !InLiquid;
			}
			private set
			{
				slipping = value;
			}
		}

		public float Friction { get; set; }

		/// <summary>
		/// Always false while frozen or dying, whatever was stored.
		/// </summary>
		public bool PreserveSpeed { get => preserveSpeed && !IsFrozen && !Dying; set => preserveSpeed = value; }

		public virtual bool CanBreakBlocksHorizontally { get => false; protected set { } }

		public virtual bool Flying => false;

		public Entity RespawnsFrom { get; protected set; }
		public bool Respawns { get; protected set; }
		public string Name { get; set; }
		public bool Pooled { get; set; }
		public bool DoNotReturnToPool { get; set; }

		public virtual bool ImmuneToBelowBonks
		{
			get { return false; }
		}

		public virtual bool CanBeStomped
		{
			get { return true; }
		}

		public virtual double AccelerationScalar => 1;

		public virtual bool CanWallSlide => false;
		public bool WallSliding => WallSlideDirection != 0;

		public int WallSlideDirection { get; set; }

		public bool Swimming { get; set; }

		public string Dialog { get; set; }

		public bool AlwaysInstantRespawn { get; set; }

		public bool ArenaExempt { get; set; }

		public bool IsGhostly { get; set; }

		public bool AlwaysFinishArena { get; set; }

		public virtual bool DamagesWhenTouched => true;

		public double AnimFrame
		{
			get
			{
				if (animState != null)
					return animState.Frame;
				return 0;
			}
		}

		/// <summary>
		/// True while any jump input has been received since the last Update.
		/// </summary>
		public bool IsRegrab => jumpingThisFrame != 0;

		public virtual bool InstantDeath
		{
			get
			{
				return false;
			}
		}

		public virtual bool WalkOffSideOfWorld
		{
			get { return true; }
		}

		public TimeSpan LastMeleeAffectedTime { get; set; }
		public virtual bool IsArenaDefeated()
		{
			return Dead;
		}

		/// <summary>
		/// Immutable jiggle state; Jiggle returns a new value each tick instead of changing this
		/// one.
		/// </summary>
		protected struct JiggleInfo
		{
			public readonly int Ticks;
			public readonly Vector2 Offset;
			public readonly int Index;

			public JiggleInfo(int ticks, Vector2 offset, int index)
			{
				this.Ticks = ticks;
				this.Offset = offset;
				this.Index = index;
			}
		}
	}
}
