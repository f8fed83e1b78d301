/*
 * Implements the shared behaviour of the playable characters: input gathering, jumping and wall
 * jumping, damage and stomping, power-ups, vehicles, the bootie slam, wall sticking, the super
 * form with its timed dash, ki speed and revival. Each frame a caller resets input with NewFrame,
 * feeds Move, Jump, Crouch, SuperCharge and similar calls, then runs Update, which advances these
 * systems before and after base.Update. Persistent values such as the power state and the saved
 * vehicle live in Core.GameState.Players under this player's Type, so they survive the entity
 * being rebuilt. Subclasses supply the sprites, state ordering and power-down effects through the
 * abstract members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Coroutines;

using Franca;
using Easing = Franca.Easing;
using Franca.Audio;
using Franca.Easing;
using Franca.Tweening;

using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
  /// <summary>
  /// Abstract base for the player characters; concrete subclasses such as Yuzu and Kiri supply the
  /// sprite, state rules and per-type tuning, while this class owns the frame loop, the collision
  /// responses and the timers that tie them together.
  /// </summary>
  public abstract class Player : Entity, IMultiJump, IMeleeAttacker, IOverworldEnt
  {
    #region Fields

    /// <summary>
    /// The player's default friction value.
    /// </summary>
    public const float DefaultPlayerFriction = 1.225f;

    /// <summary>
    /// The scalar used to convert time to game pixels to drift back from a speed scalar.
    /// </summary>
    public const double SpeedDecayScalar = 2.5;

    /// <summary>
    /// The scalar applied to movement speed when Ki Speed is at max.
    /// </summary>
    public const double DefaultKiSpeedRunScalar = 1.8559999999999999;

    /// <summary>
    /// How long the player is invulnerable after powering down.
    /// </summary>
    public const int InvulTimeSeconds = 2;

    /// <summary>
    /// How fast Ki Speed charges per second.
    /// </summary>
    public const double DefaultKiSpeedPerSecond = 0.7875000000000001;

    /// <summary>
    /// The threshold above which the player's movement speed is boosted by Ki Speed.
    /// </summary>
    public const double DefaultSprintThreshold = 0.975;

    /// <summary>
    /// The maximum number of projectiles the player can have active.
    /// </summary>
    public const int MaxProjectiles = 5;

    /// <summary>
    /// The amount of downward thrust (in pixels per frame) used when the player is standing on a bootie platform and jumps.
    /// </summary>
    public const double BootieWalkJumpForce = 0.025;

    /// <summary>
    /// The timeout in which the player can attempt to wall stick while their melee attack still exists.
    /// </summary>
    public const double WallStickTimeoutSeconds = 2.0;

    /// <summary>
    /// How long a boot hop lasts before its state expires.
    /// </summary>
    public static readonly TimeSpan BootieCoyoteTime = TimeSpan.FromSeconds(0.275);

    /// <summary>
    /// How long after landing that the player can still do a melee attack and wall stick, in seconds.
    /// </summary>
    public const double WallStickGraceTime = 150.0 / 1000.0;

    /// <summary>
    /// The number of ticks (60 per second) between movement dust kickups in-game.
    /// </summary>
    public const int DustTicks = 24;

    /// <summary>
    /// How much bonus movement speed the player receives when starting to move.
    /// </summary>
    public const double PreKiSpeedBonusFactor = 0.35;

    /// <summary>
    /// The number of animation frames per second when powering up or down.
    /// </summary>
    public const double DefaultPowUpDnAnimationFps = 10.0;

    /// <summary>
    /// The speed scalar to apply to the new sprite animation when powering up or down.
    /// </summary>
    public const double DefaultPowUpDnAnimationSpeedScalar = 1.25;

    /// <summary>
    /// The time for when the player should switch sprites while powering up or down.
    /// </summary>
    public const double DefaultTransformSpriteBeginTime = 0.16;

    /// <summary>
    /// The time for when the player should have finished switching sprites while powering up or down.
    /// </summary>
    public const double DefaultTransformSpriteEndTime = 0.32;

    /// <summary>
    /// How many frames to pause for when powering up.
    /// </summary>
    public const int DefaultPowUpHitstop = 10;

    /// <summary>
    /// How many frames to pause for when powering down.
    /// </summary>
    public const int DefaultPowDnHitstop = 10;

    /// <summary>
    /// How long the player's super fox state lasts.
    /// </summary>
    public const double SuperFoxDuration = 12.0;

    /// <summary>
    /// How many seconds before the end of the super fox state it enters its slow phase.
    /// </summary>
    public const double SuperFoxSlowSeconds = 3.0;

    /// <summary>
    /// How long you can activate the super charge for, in seconds.
    /// </summary>
    public const double SuperChargeSeconds = 0.5;

    /// <summary>
    /// Multiplies the player's movement speed by this much during super charge.
    /// </summary>
    public const double SuperChargeSpeedScalar = 1.5;

    /// <summary>
    /// How long the player has to provide input after being revived before the dev flying prompt triggers.
    /// </summary>
    public const double FlyPromptInputSeconds = 500.0 / 1000.0;

    /// <summary>
    /// How many bits to use for the LFSR for the pitch variation on the player's spin jump sounds.
    /// </summary>
    public const int PitchLfsrBits = 6;

    /// <summary>
    /// The period of values the LFSR will cycle between.
    /// </summary>
    public static readonly int PitchLfsrPeriod = (int)Math.Pow(2, PitchLfsrBits);

    /// <summary>
    /// Shared by every player instance, so successive spin-jump pitches come from one sequence;
    /// GetRandomPitch divides each Shift result by PitchLfsrPeriod (64) to get a fraction.
    /// </summary>
    public static readonly LFSR PitchLfsr = new LFSR(PitchLfsrBits, 1);

    /// <summary>
    /// Floor for the run scalar: Update decays it by elapsed/2.5 per frame and then feeds it back
    /// through GetRunScalar, so top speed eases down instead of dropping the moment ki speed falls.
    /// </summary>
    protected double lastRunSpeedScalar;

    /// <summary>
    /// Charge level kept in 0..1; at or above SprintThreshold the player counts as Sprinting and
    /// gets the full KiSpeedRunScalar.
    /// </summary>
    protected double kiSpeed;
    /// <summary>
    /// Latches after the ki-speed sound plays so it fires once per sprint; it re-arms only once
    /// kiSpeed drops below 85% of SprintThreshold.
    /// </summary>
    bool kiSpeedAudioPlayed;

    /// <summary>
    /// Counts physics ticks toward the next dust puff and wraps at DustTicks.
    /// </summary>
    int dustTicks;
    /// <summary>
    /// Incremented per dust puff and used to vary its offset and animation.
    /// </summary>
    int dustIndex;

    /// <summary>
    /// How long until the player is no longer invulnerable.
    /// </summary>
    protected TimeSpan invulTimeout;

    /// <summary>
    /// The sound of the jump instance currently playing.
    /// </summary>
    protected ISoundInstance jumpSound;

    /// <summary>
    /// Whether to play the special animation wind-up or wind-down for a spin jump.
    /// </summary>
    protected SpecialAnim specialAnim;

    /// <summary>
    /// Whether the player's next jump should be when exiting a vehicle.
    /// </summary>
    bool isVehicleExitJump = false;

    /// <summary>
    /// How many double jumps the player has performed.
    /// </summary>
    protected int timesJumped;

    /// <summary>
    /// Whether the player is currently boot hopping.
    /// </summary>
    bool bootieGravity;

    /// <summary>
    /// How long until the boot hopping state expires.
    /// </summary>
    TimeSpan bootieCoyoteTime;

    /// <summary>
    /// The y position of a boot hop's start.
    /// </summary>
    double bootieStartY;

    /// <summary>
    /// The z position of a boot hop's start.
    /// </summary>
    double bootieStartZ;

    /// <summary>
    /// Bootie slam coroutine, as a member variable so we can poke it as the slam ends mid-way.
    /// </summary>
    Coroutine<int> slam;

    /// <summary>
    /// To tell the slam coroutine if the player released crouch during the slam.
    /// </summary>
    bool resetSlam;

    /// <summary>
    /// To tell the bootie slam coroutine that the slam has ended for a reason other than the player releasing crouch.
    /// </summary>
    bool slamEnded;

    /// <summary>
    /// What time the player started wall sticking.
    /// </summary>
    TimeSpan wallStickTime;

    /// <summary>
    /// The entity being grabbed by a shell when the player is in wall stick.
    /// </summary>
    Entity wallStickEntity;
    /// <summary>
    /// Current grabber; stays set until StopGrab, and IsGrabbed also asks it whether it has
    /// finished.
    /// </summary>
    protected IGrabber grabber;

    /// <summary>
    /// GravityScalar and SpeedScalar captured in Die so Revive can put them back.
    /// </summary>
    double gravScalarOnDeath;

    SpeedScalar speedScalarOnDeath;

    /// <summary>
    /// Game-time deadlines for the revive cloud's flicker and exit; zero means not scheduled, and
    /// while the fly prompt shows, Update advances both by elapsed time so they do not run out.
    /// </summary>
    TimeSpan reviveCloudFlickerTime;

    TimeSpan reviveCloudDespawnTime;

    /// <summary>
    /// True from Revive until CheckReviveCollisions finds the player free of overlaps and turns
    /// collision back on.
    /// </summary>
    bool revived;

    /// <summary>
    /// Real time spent giving movement input since a non-arcade revive; 0.5 s of it hides the fly
    /// prompt.
    /// </summary>
    TimeSpan reviveInputTime;

    /// <summary>
    /// Direction flags merged from every Move call this frame; NewFrame clears them.
    /// </summary>
    protected AggregateMovement movement;

    /// <summary>
    /// Each input field pairs with a timestamp; NewFrame resets every input to None each frame.
    /// </summary>
    protected InputType specialInput;

    protected TimeSpan specialInputPressedTime;

    protected InputType mainInput;

    protected TimeSpan mainInputPressedTime;

    protected InputType altInput;

    protected TimeSpan altInputPressedTime;

    protected InputType upInput;

    protected TimeSpan upInputPressedTime;
    /// <summary>
    /// Wall-slide side recorded while sliding; a wall jump sets nextWallSlideDirection to its
    /// opposite so TryWallSlide refuses the same wall until Land clears it.
    /// </summary>
    protected int lastWallSlideDirection;
    protected int nextWallSlideDirection;
    /// <summary>
    /// Deadline for a coyote wall jump after leaving a wall; refreshed every airborne wall-slide
    /// frame in Update.
    /// </summary>
    protected TimeSpan wallJumpTimeout;
    protected TimeSpan wallSlideDuration;

    /// <summary>
    /// Super dash bookkeeping: charges left this airtime, time left, and whether the input was seen
    /// this frame.
    /// </summary>
    SuperChargeInfo superCharge;

    /// <summary>
    /// Serialized player state captured by SetDefaultCutsceneSprite and read back by
    /// RestoreNonCutsceneState.
    /// </summary>
    byte[] savedPlayerState;

    #endregion

    #region New Player Methods

    // Sprite management

    protected abstract void ChangeSprite(PlayerState state);

    /// <summary>
    /// Resets to the type's default state; ReviveInvuln calls it with immediate true after a
    /// non-arcade revive.
    /// </summary>
    public abstract void ChangeStateDefault(bool immediate);

    // Damage

    /// <summary>
    /// Checks if the player is currently immune from being damaged by the given damage source.
    /// </summary>
    protected abstract bool IsImmune(IDamageSource source);
    #endregion

    #region Entity Methods

    /// <summary>
    /// Appends this class's public and private instance fields, found by reflection, before handing
    /// the list to the base class.
    /// </summary>
    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
      return base.GatherFields(fields.Add(typeof(Player).GetFields(Entity.PubPrivInst)));
    }

    /// <summary>
    /// Builds a fresh player of the requested type that keeps the old one's ID, data and position;
    /// an unlisted type throws.
    /// </summary>
    public static Player MakePlayerEntity(Player player, PlayerType type)
    {
      if(player == null)
      {
        throw new ArgumentNullException(nameof(player));
      }

      Player other;
      switch(type)
      {
        case PlayerType.Yuzu:
          other = new Yuzu(player.ID, player.data, player.Position) { IsPlayer = true };
          break;
        case PlayerType.Kiri:
          other = new Kiri(player.ID, player.data, player.Position) { IsPlayer = true };
          break;
        default:
          throw new NotImplementedException($"Unknown player type in MakePlayerEntity: {type}");
      }
      // Starts the depth coordinate at the same value as Y.
      other.Z = other.Y;
      return other;
    }
    #endregion

    #region Player Entity Methods

    #region IMultiJump

    // Element used for states unique to player type
    public abstract bool IsWorseState(PlayerState state);
    /// <summary>
    /// PowerUp rejects any state for which this or IsWorseState returns true.
    /// </summary>
    public abstract bool IsIncompatibleState(PlayerState state);

    // Powerup effects unique to player types
    protected abstract void ApplyPowerDownEffects(PlayerState state);
    #endregion
    #endregion

    #region IOverworldEnt
    /// <summary>
    /// Sprite asset for the overworld; IsDefaultAnim and MakeOverworld check Assets.Has before
    /// using it.
    /// </summary>
    protected abstract AssetType OverworldSpriteAsset { get; }

    #endregion

    #region New Methods

    /// <summary>
    /// The explicit drawOrder from the base wins, then the caller's default, then
    /// SpriteDrawOrder.Player.
    /// </summary>
    public Player(int id, ISprite sprite, JVal data, Vector2 pos, SpriteDrawOrder?
                  defaultDrawOrder = default(SpriteDrawOrder?))
      : base(id, sprite, data, pos)
    {
      Friction = DefaultPlayerFriction;
      DrawOrder = drawOrder ?? defaultDrawOrder ?? SpriteDrawOrder.Player;

      // Seeds LastPos so the first frame has a previous position to compare with.
      LastPos = Pos3D;
      superCharge = SuperChargeInfo.MakeDefault();
    }

    /// <summary>
    /// Must run at the start of every frame before the input calls, since AggregateInput only adds
    /// flags and never clears them.
    /// </summary>
    public virtual void NewFrame()
    {
      movement = AggregateMovement.None;
      mainInput = InputType.None;
      altInput = InputType.None;
      specialInput = InputType.None;
      upInput = InputType.None;
    }

    /// <summary>
    /// Merges a direction into the frame's flags and settles conflicts: with Left and Right both
    /// set only Right remains, and with Up and Down only Up remains, so holding Left then Right
    /// yields Right alone.
    /// </summary>
    protected void AggregateInput(AggregateMovement movement)
    {
      this.movement |= movement;
      if(this.movement.Left() && this.movement.Right())
      {
        this.movement &= ~AggregateMovement.Left;
      }

      if(this.movement.Up() && this.movement.Down())
      {
        this.movement &= ~AggregateMovement.Down;
      }
    }

    public virtual void ProcessAggregateInput() { }

    /// <summary>
    /// Should alters the player's sprite, etc., to their state.
    /// </summary>
    public virtual void ProcessStateUpdate() { }

    public abstract int JumpCount { get; }

    public abstract PlayerType? Type { get; }

    /// <summary>
    /// Saves the player's state and strips super, vehicle, slam and melee effects before a
    /// cutscene; players without a Type are skipped.
    /// </summary>
    public virtual void SetDefaultCutsceneSprite()
    {
      if(!Type.HasValue)
      {
        return;
      }

      savedPlayerState = GameState.SavePlayerState(Core.GameState.ActiveState);

      StopAllTheThings();
      ExitAndDespawnVehicle();
      StopAllTheThings();
      StopSuperFox(false);
      StopAllTheThings();
    }

    /// <summary>
    /// Reads the bytes saved by SetDefaultCutsceneSprite, so that call must come first; with
    /// changeSprite set it also rebuilds the sprite and re-enters the vehicle stored in the game
    /// state.
    /// </summary>
    public virtual void RestoreNonCutsceneState(bool changeSprite)
    {
      if(!Type.HasValue)
      {
        return;
      }

      JVal playerState;
      using(var s = new MemoryStream(savedPlayerState))
      {
        var r = new BinJsonReader();
        playerState = r.Read(s);
      }

      Core.GameState.Players[Type.Value].Load(playerState, true);

      if(changeSprite)
      {
        ChangeSprite(true);

        // Create yields null when no vehicle is stored, which leaves the player on foot.
        var vehicle = Core.GameState.PlayerVehicle.Create() as Entity;
        if(vehicle != null)
        {
          vehicle.Map = Map;
          EnterVehicle(vehicle);
        }
      }
    }

    /// <summary>
    /// Picks the sprite for the current State, then lets a ridden vehicle override it; a null
    /// vehicle sprite keeps the state sprite.
    /// </summary>
    public void ChangeSprite(bool cancelMeleeAttack)
    {
      if(cancelMeleeAttack)
      {
        CancelMeleeAttack();
      }
      ChangeSprite(State);

      if(Vehicle != null)
      {
        Sprite = Vehicle.GetSprite(State, this) ?? Sprite;
      }
    }

    protected override void OnJump()
    {
      base.OnJump();
      OnJump(1.0);
    }

    /// <summary>
    /// Leaving the ground ends any boot hop; a spin jump with a wind-up animation restarts the
    /// frame counter and uncrouches so GetTexSpecial can show the wind-up.
    /// </summary>
    protected virtual void OnJump(double soundPitch)
    {
      bootieGravity = false;

      PlayJumpSound(soundPitch);

      if(JumpStyle == JumpStyle.Spin && Sprite.HasSpecialWindUp)
      {
        specialAnim = SpecialAnim.Pre;
        frame = 0;
        IsCrouched = false;
      }
    }

    /// <summary>
    /// Only one tracked jump sound plays at a time: the earlier one is stopped before the next
    /// starts.
    /// </summary>
    void PlayJumpSound(double pitch)
    {
      if(jumpSound != null && jumpSound.State != AudioState.Stopped)
      {
        jumpSound.Stop();
      }

      // Uses the swim sound only when the player is in liquid and the physics also reports a
      // liquid environment there.
      AssetType sfxType = InLiquid && Physics.GetLiquidEnv(this) != LiquidType.None ?
                          AssetType.SfxSwim : AssetType.SfxJump;

      double volume = 1.0;
      double localPitch = pitch;

      // Spin jumps swap to the spin sound at double volume and a fixed pitch, ignoring the pitch
      // argument.
      if(sfxType != AssetType.SfxSwim && JumpStyle == JumpStyle.Spin)
      {
        volume = 2.0;
        localPitch = 1.0;
        sfxType = AssetType.SfxSpinJump;
      }

      jumpSound = Audio.PlaySound(sfxType, volume, localPitch);
      // The spin sound is not tracked, so the apex check in Update never cuts it short.
      if(JumpStyle == JumpStyle.Spin)
      {
        jumpSound = null;
      }

      // For a non-swim jump in liquid, probes a quarter tile higher, restores the position, and
      // splashes only if that raised spot has no collision.
      if(InLiquid && sfxType != AssetType.SfxSwim)
      {
        var pos3D = Pos3D;
        Position = new Vector2(Position.X, Position.Y - 0.25);
        GetCollisionInfo(out var rect, out _, out var rectFP);
        Pos3D = pos3D;
        var isOvershoot = Physics.HasCollisions(this, rect, RectangleF.Empty, rectFP);
        if(!isOvershoot)
        {
          DoSplashEffects(LiquidEnvironment);
        }
      }
    }


    /// <summary>
    /// Plays the splash sound and bursts particles over the collision rectangle using the liquid's
    /// splash palette.
    /// </summary>
    public void DoSplashEffects(LiquidInfo liquid)
    {
      GetCollisionInfo(out var rect, out var rectF, out _);

      Audio.PlaySound(AssetType.SfxSplash);

      BlockParticle.SpawnBlockParticles(rectF, Palette.GetOrCreatePalette(liquid.SplashPalette));
    }

    /// <summary>
    /// Jumping out of a vehicle only works if the vehicle allows it; the melee attack is cancelled
    /// first.
    /// </summary>
    protected override bool TryExitVehicleWithJump()
    {
      if(Vehicle != null && Vehicle.CanJumpExit)
      {
        CancelMeleeAttack();
        ExitVehicle(true);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Each call counts one jump attempt, even a refused one; Land resets the count, so with
    /// JumpCount 2 the first call passes (1 &lt; 2) and the second fails (2 &lt; 2).
    /// </summary>
    public virtual bool TryJump() => !IsCrouched && (timesJumped += 1) < JumpCount;

    /// <summary>
    /// Two paths allow a wall jump: while sliding, with a jump pressed this very frame or still
    /// inside the jump buffer; or shortly after leaving the wall, on-air and inside both the
    /// wall-jump coyote window and the buffer. Flying always blocks it.
    /// </summary>
    protected override bool TryWallJump()
    {
      if(((WallSliding &&
          ((jumpingThisFrame == 1) ||
           ((jumpingThisFrame > 0) && (Time.Game <= jumpBufferTimeout)))) ||
          (!WallSliding &&
           !OnGround &&
           (jumpingThisFrame > 0) &&
           (Time.Game <= wallJumpTimeout) &&
           (Time.Game <= jumpBufferTimeout))) &&
         !Flying)
      {
        // Clearing both timers stops a second coyote jump and restarts the slide slowdown on the
        // next wall.
        wallJumpTimeout = TimeSpan.Zero;
        wallSlideDuration = TimeSpan.Zero;
        // Turns the player away from the wall: a wall on the left while facing left (Mirror) flips
        // to face right.
        if((lastWallSlideDirection < 0 && Mirror) || (lastWallSlideDirection > 0 && !Mirror))
        {
          Flip();
        }

        // Blocks sliding on the wall just left until the player lands.
        nextWallSlideDirection = -lastWallSlideDirection;

        SpeedX = lastMoveDir * Physics.GetMaxAccel(this);

        DoJump();

        return true;
      }

      return false;
    }

    /// <summary>
    /// Adds one rule to the base check: after a wall jump only the opposite side may be slid on; 0
    /// means either side.
    /// </summary>
    public override bool TryWallSlide(int direction)
    {
      if(!base.TryWallSlide(direction))
      {
        return false;
      }

      if((nextWallSlideDirection != 0) && (nextWallSlideDirection != direction))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Over the first second on a wall the speed blends from baseSlideSpeed toward normalFallSpeed
    /// along a quadratic ease-in; from one second on it returns NaN.
    /// </summary>
    public override double GetWallSlideSpeed(double baseSlideSpeed, double normalFallSpeed)
    {
      var time = Calc.Clamp(wallSlideDuration.TotalSeconds, 0.0, 1.0);

      if(time >= 1.0)
      {
        return double.NaN;
      }

      return Calc.Lerp(baseSlideSpeed, normalFallSpeed, Easing.QuadraticEase.In.Ease(time));
    }

    /// <summary>
    /// Restores the one super-charge use, starts any spin ease-out, and clears all per-airtime
    /// state (hop, exit jump, jump count, wall-jump side and timers) before the base landing logic.
    /// </summary>
    public override void Land()
    {
      superCharge.RemainingCharges = 1;

      if(JumpStyle == JumpStyle.Spin && Sprite.HasSpecialEaseOut)
      {
        specialAnim = SpecialAnim.Post;
        frame = 0;
      }

      // Landing on an anchor that is itself a wall sticker disables wall sticking; any other
      // landing enables it.
      if(Anchor is { IsWallSticker: true })
      {
        CanWallStick = false;
      }
      else
      {
        CanWallStick = true;
      }

      if(IsBootieSlam)
      {
        EndBootieSlam();
      }

      bootieGravity = false;
      isVehicleExitJump = false;
      timesJumped = 0;

      nextWallSlideDirection = 0;
      wallJumpTimeout = TimeSpan.Zero;
      wallSlideDuration = TimeSpan.Zero;

      base.Land();
    }

    /// <summary>
    /// A bounce ends any slam and boot hop before the base bounce runs.
    /// </summary>
    public override void Bounce(double scalar = BounceJumpHeightScalar)
    {
      if(IsBootieSlam)
      {
        EndBootieSlam();
      }

      bootieGravity = false;
      base.Bounce(scalar);
    }

    /// <summary>
    /// A boolean "player" entry in the entity's JSON sets IsPlayer; other types of the value are
    /// ignored.
    /// </summary>
    public override void SetProperties(JVal json)
    {
      base.SetProperties(json);

      if(json.ContainsKey("player"))
      {
        if(json["player"].IsBool)
        {
          IsPlayer = (bool)json["player"];
        }
      }
    }

    /// <summary>
    /// While super, a non-immediate change is only cached and applied when super ends. Picking the
    /// super state enters super; picking another state while super leaves it. The sprite updates
    /// now only when immediate, otherwise a tween such as AnimatePowUpDn swaps it.
    /// </summary>
    public virtual void ChangeState(PlayerState desiredState, bool immediate)
    {
      if(IsSuper && !immediate)
      {
        Core.GameState.Super.CachedState = desiredState;
        return;
      }
      else if(Super.HasValue && (desiredState == Super.Value))
      {
        SuperFox();
      }
      else if(IsSuper)
      {
        StopSuperFox(false);
      }

      var oldState = State;
      State = desiredState;

      if(immediate)
      {
        ChangeSprite(CancelMeleeWhenChangingSprite(oldState, State));
      }
    }

    public virtual bool CancelMeleeWhenChangingSprite(PlayerState fromState, PlayerState toState) => true;

    /// <summary>
    /// Lava damage and sources flagged InstantDeath kill outright instead of powering down.
    /// </summary>
    protected virtual bool IsInstantKill(IDamageSource source) =>
      (source == TileInfo.LavaDamage) || source.InstantDeath;

    protected virtual double GetPowerDownScalar(IDamageSource source)
    {
      return 1.0;
    }

    /// <summary>
    /// Checks run in order: sources that are not instant death are ignored under god mode, while
    /// dying, invulnerable, super or shielded by the vehicle, then if the source does not hurt on
    /// touch, then if the player is immune. A revive cloud makes even instant-death sources face
    /// those checks.
    /// </summary>
    protected virtual void Hit(IDamageSource source)
    {
      var instantKill = source.InstantDeath;

      if(Vehicle is Cloud cloud && cloud.IsReviveCloud)
      {
        instantKill = false;
      }

      if(!instantKill)
      {
        if((Core.GodMode && Core.CheatsEnabled && IsPlayer) ||
           (Map != null && Map.GodMode) ||
           Dying || Invulnerable || IsSuper ||
           (Vehicle != null && Vehicle.ProtectsFrom(source)))
        {
          return;
        }

        if((source == null) || !(source.DamagesWhenTouched))
        {
          return;
        }

        if(IsImmune(source))
        {
          return;
        }
      }

      Achievement.HitThisLevel = true;

      var instantDeath = false;

      // A parent map flagged InstantDeath turns every hit that gets this far into death.
      if(Map != null && Map.Parent != null && Map.Parent.InstantDeath)
      {
        instantDeath = true;
      }

      if(IsInstantKill(source) || instantDeath)
      {
        Die();
      }
      else
      {
        var powerDownScalar = GetPowerDownScalar(source);

        // CanBeKilled gates only the power-down; the source still gets its immunity below.
        if(CanBeKilled)
        {
          PowerDown(powerDownScalar, CancelMeleeWhenPoweringDown);
        }

        if(source is Entity ent)
        {
          ent.AddImmunity(this, TimeSpan.FromSeconds(-0.5));
        }
      }
    }

    /// <summary>
    /// Lets the target decide the stomp outcome; explosions and regular hits both damage it, and a
    /// target that dies has its own death sound marked as played so it is not doubled.
    /// </summary>
    protected bool StompEntity(Entity ent)
    {
      var info = GetStompEventInfo();
      var result = ent.Stomped(info);

      switch(result)
      {
        case StompResult.Exploded:
          DamageTarget(ent, DamageType.Stomp);

          Audio.PlaySound(AssetType.SfxExplode);
          Audio.PlaySound(AssetType.SfxStomp, 0.75, 1.33);

          if(ent.Dead || ent.Dying)
          {
            ent.DeathAudioPlayed = true;
          }
          break;
        case StompResult.Bounce:
        case StompResult.Hit:
          DamageTarget(ent, DamageType.Stomp);

          Audio.PlaySound(AssetType.SfxStomp);

          if(ent.Dead || ent.Dying)
          {
            ent.DeathAudioPlayed = true;
          }
          break;
        case StompResult.Deflect:
          Core.SpawnParticle(AssetType.ParticleSpinBounce, Position);
          Audio.PlaySound(AssetType.SfxDeflect);
          break;
      }

      // Any result but Hurt counts as a stomp, so Deflect still bounces the player.
      return result != StompResult.Hurt;
    }

    public virtual void DamageTarget(Entity entity, DamageType type) { }

    /// <summary>
    /// Only applies while butt sliding to a killable target not immune to the player; ApplyDefault
    /// kills it, PlaySfx only makes the sound, and any other result reports failure so Touch falls
    /// back to other handling.
    /// </summary>
    bool ApplyButtSlide(Entity target)
    {
      if(!ButtSliding)
      {
        return false;
      }

      if(!(target?.CanBeKilled ?? false) || (target?.IsImmuneTo(this) ?? false))
      {
        return false;
      }

      var result = target.OnTakeMeleeDamage(this);

      switch(result)
      {
        case MeleeDamageResult.ApplyDefault:
          target.Die();
          break;
        case MeleeDamageResult.PlaySfx:
          Audio.PlaySound(AssetType.SfxStomp);
          break;
        default:
          return false;
      }

      return true;
    }

    /// <summary>
    /// Resolves a touch in priority order: dead targets are ignored, super kills hostiles, grabs
    /// and immunity cancel it, vehicles are boarded, then carriables, plain enemies, shells,
    /// power-ups and tile entities each get their own handling. A source that is not an entity
    /// always goes straight to Hit.
    /// </summary>
    public virtual void Touch(IDamageSource source, bool stomp, bool isExtendedStomp)
    {
      if(stomp)
      {
        // A stomp only counts if this player can stomp at all; cloud riders cannot.
        stomp = CanStomp(source);
      }

      if(source is Entity ent)
      {
        if(ent.Dying || ent.Dead)
        {
          return;
        }

        if(stomp && ent.IsImmuneTo(this))
        {
          stomp = false;
        }

        // Bosses resist super contact unless the super dash is active; either way the touch ends
        // here.
        if(IsSuper && IsHostileTo(ent, this))
        {
          // If it's not a boss or we're supercharged, kill the entity
          if(!(ent is IBoss) || IsSuperCharge)
          {
            var result = ent.OnTakeSuperDamage(this);

            switch(result)
            {
              case SuperDamageResult.ApplyDefault:
                DamageTarget(ent, DamageType.Super);

                ent.Die();
                break;
              case SuperDamageResult.SfxOnly:
                Audio.PlaySound(AssetType.SfxStomp);
                break;
            }
          }

          return;
        }

        if(IsGrabbed)
        {
          // If we're grabbed and get hit, just ignore it
          return;
        }

        if(!stomp && IsImmuneTo(ent))
        {
          // If we can't stomp, and the entity is immune to us, ignore the collision
          return;
        }

        // Only boards when not already riding and not immune, which keeps the player from
        // instantly re-entering a vehicle it just left.
        if(ent is IVehicle && !IsImmuneTo(ent) && (VehicleType == VehicleType.None))
        {
          EnterVehicle(ent);
          return;
        }

        var powerup = ent as PowerUp;
        var tileEnt = ent as TileEntity;
        var shell = ent as IShellEntity;
        var carriable = ent as ICarriable;

        // Handles entities that are neither power-ups, tile entities nor shells: carry, ignore if
        // passive or friendly, then stomp, butt slide or take damage.
        if((powerup == null) && (tileEnt == null) && (shell == null))
        {
          if((carriable != null) && carriable.IsCarriable)
          {
            if(TryPickup && !Carrying)
            {
              Carry(ent);
              return;
            }
          }
          else if((((ent.AI is IPacifiableAI ai) && ai.IsPassive(this)) || !IsHostileTo(ent, this)))
          {
            // ignore non-hostile entity touches
          }
          else
          {
            // A successful stomp bounces the player and adds immunity so the same overlap does not
            // hit again next frame.
            if(stomp && StompEntity(ent))
            {
              Bounce();
              AddImmunity(ent);
              return;
            }
            else if(ApplyButtSlide(ent))
            {
              AddImmunity(ent);
              return;
            }
            else
            {
              if(isExtendedStomp)
              {
                // ignore non-stomps from the side only, this is to prevent grouping
              }
              else
              {
                Hit(source);
                return;
              }
            }
          }
        }

        // Shells: a butt slide kills; a stomp on a shell that is out, bouncing, or overridden by
        // an exploding stomp counts as a stomp; a resting shell is carried when rising or level
        // and pickup is held, otherwise kicked.
        if(shell != null)
        {
          var shellState = shell.ShellState;
          var overridingStompResult = GetStompEventInfo().DefaultEnemyStompResult() == StompResult.Exploded;

          if(ApplyButtSlide(shell as Entity))
          {
            // Kill if ButtSlide worked
            AddImmunity(ent);
            return;
          }

          if(stomp)
          {
            if(shellState.CanStomp)
            {
              if((!shellState.InShell || shellState.Bouncing) || overridingStompResult)
              {
                if(StompEntity(ent))
                {
                  Bounce();
                  AddImmunity(ent);
                  return;
                }
              }
              else
              {
                if((SpeedY <= 0) && TryPickup && !Carrying)
                {
                  Carry(ent);
                  return;
                }

                // Not stomping a shell in-flight, kick it
                KickEntity(ent);
                return;
              }
            }
          }
          else
          {
            // Touched from the side: an exposed enemy hurts, a bouncing shell hurts only if moving
            // toward the player, and a resting shell is picked up or kicked.
            if(!shellState.InShell)
            {
              Hit(source);

              return;
            }
            else if(shellState.Bouncing)
            {
              if((ent.Mirror && (ent.X >= X)) || (!ent.Mirror && (ent.X <= X)))
              {
                Hit(source);
                return;
              }
            }
            else if(shellState.CanStomp)
            {
              if(TryPickup && !Carrying)
              {
                Carry(ent);
                return;
              }

              // Not stomping a shell in-flight, kick it
              KickEntity(ent);
              return;
            }
          }
        }
        else if(carriable != null)
        {
          if(carriable.IsCarriable && TryPickup && !Carrying)
          {
            Carry(ent);
            return;
          }
        }
        else if(powerup != null)
        {
          // A power-up whose PickedUp returns false and which allows bonus coins pays 10 coins
          // instead.
          if(!powerup.IsIcon && !powerup.PickedUp(this) && !powerup.NoBonusCoins)
          {
            Core.GameState.Coins += 10;
            Coin.PlayCoinSound();
          }
        }
        else if(tileEnt != null)
        {
          tileEnt.Touched(this);
          return;
        }
      }
      else
      {
        Hit(source);
      }
    }

    /// <summary>
    /// Serves the spin-jump wind-up or landing ease-out frame until the animation loops once, then
    /// clears specialAnim and reports false so normal frames resume.
    /// </summary>
    protected bool GetTexSpecial(out ISpriteFrame result)
    {
      if((Jumping && (JumpStyle == JumpStyle.Spin)) && (specialAnim == SpecialAnim.Pre) && Sprite.HasSpecialWindUp)
      {
        var tex = Sprite.GetSpecialWindUp(animState, Carrying);
        if(!HasAnimLooped)
        {
          result = tex;
          return true;
        }
        else
        {
          specialAnim = SpecialAnim.None;
        }
      }
      else if(specialAnim == SpecialAnim.Post)
      {
        var tex = Sprite.GetSpecialEaseOut(animState, Carrying);
        if(!HasAnimLooped)
        {
          result = tex;
          return true;
        }
        else
        {
          specialAnim = SpecialAnim.None;
        }
      }

      result = null;
      return false;
    }

    /// <summary>
    /// Runs a three-step tween: a poof lasting TransformSpriteBeginTime, then half the swap window
    /// fading out, the sprite change, and half fading in; with the defaults that is 0.16 s, 0.08 s
    /// and 0.08 s. Each tick keeps the particle one unit above the player.
    /// </summary>
    protected void AnimatePowUpDn(ParticleRef particle, bool pauseBeforeTransform, PlayerState fromState, PlayerState toState)
    {
      var spriteTweenDur = TransformSpriteEndTime - TransformSpriteBeginTime;
      TweenPause pause = null;

      // Power-downs first hold for 0.6 s with PoweringUpDown set, which is cleared when the
      // sequence starts.
      if(pauseBeforeTransform)
      {
        PoweringUpDown = true;
        pause = Tween.Pause(0.6, Core.RealTimeTweens);
      }

      var seq = Tween.Sequence(Core.RealTimeTweens,
        // Poof
        Tween.Double().From(0).To(1.0).Duration(TransformSpriteBeginTime).OnStart(() => {
          Core.SpawnParticle(particle);
          PlayPoofSound();
        }).OnTick(_ => {
          particle.Value.Position = new Vector2(X, Y - 1);
        }),
        // Out...
        Tween.Double().From(1.0).To(0).Duration(spriteTweenDur / 2.0).OnTick(_ => {
          particle.Value.Position = new Vector2(X, Y - 1);
        }).OnFinish(() => {
          ChangeSprite(CancelMeleeWhenChangingSprite(fromState, toState));
        }),
        //... and In!
        Tween.Double().From(0).To(1.0).OnTick(_ => {
          particle.Value.Position = new Vector2(X, Y - 1);
        }).Duration(spriteTweenDur / 2.0)
      );

      if(pause == null)
      {
        seq.Start();
      }
      else
      {
        PoweringUpDown = true;
        pause.OnFinish(() => {
          PoweringUpDown = false;
          seq.Start();
        });
        pause.Start();
      }
    }

    public bool PowerUp(PlayerState state) =>
      PowerUp(state, CancelMeleeWhenPoweringUp);

    /// <summary>
    /// Refuses worse, incompatible or unchanged states, and also a state already cached to return
    /// to after super. On success it freezes for DefaultPowUpHitstop frames, plays effects, and
    /// changes state without an immediate sprite swap, leaving the swap to the tween.
    /// </summary>
    protected virtual bool PowerUp(PlayerState state, bool cancelMeleeAttack)
    {
      if(IsWorseState(state) || IsIncompatibleState(state))
      {
        return false;
      }

      if((state == State) ||
         (IsSuper && (Core.GameState.Super.CachedState == state)))
      {
        return false;
      }

      if(cancelMeleeAttack)
      {
        CancelMeleeAttack();
      }

      // The old State is read for the animation before ChangeState overwrites it.
      Hitstop.Stop(DefaultPowUpHitstop);
      PlayPowerUpSound();

      var particle = ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticlePowerUp), new Vector2(X, Y - 1));
      particle.Value.Flags = ParticleFlags.PowerUp;

      AnimatePowUpDn(particle, false, State, state);

      ChangeState(state, false);

      return true;
    }

    public virtual void PowerDown(double invulnTimeScalar) =>
      PowerDown(invulnTimeScalar, CancelMeleeWhenPoweringDown);

    /// <summary>
    /// Losing a vehicle takes the place of the state loss; ApplyPowerDownEffects runs only on foot.
    /// The player then gets InvulTimeSeconds times the scalar of invulnerability, for example 2 s ×
    /// 0.5 = 1 s.
    /// </summary>
    public virtual void PowerDown(double invulnTimeScalar, bool cancelMeleeAttack)
    {
      if(cancelMeleeAttack)
      {
        CancelMeleeAttack();
      }

      var oldState = State;
      if(this.VehicleType != VehicleType.None)
      {
        ExitAndDespawnVehicle();
      }
      else
      {
        ApplyPowerDownEffects(State);
      }

      // Hack: Some vehicles will set Dying in ExitAndDespawnVehicle.
      // For those, let's not bother with the powerdown sequence.
      if(!Dying)
      {
        PlayPowerDownSound();

        Hitstop.Stop(DefaultPowDnHitstop);

        var particle = ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticlePowerDown), new Vector2(X, Y - 1));
        particle.Value.Flags = ParticleFlags.PowerUp;

        AnimatePowUpDn(particle, true, oldState, State);

        Invulnerable = true;
        invulTimeout = Time.Game + TimeSpan.FromSeconds(InvulTimeSeconds * invulnTimeScalar);
      }
    }

    public static void PlayPoofSound()
    {
      Audio.PlaySound(AssetType.SfxPoof, 2);
    }

    public static void PlayPowerDownSound()
    {
      Audio.PlaySound(AssetType.SfxPowerDown, 2);
    }

    public static void PlayPowerUpSound()
    {
      Audio.PlaySound(AssetType.SfxPowerUp, 2);
    }

    public virtual bool PoweringUpDown { get; set; }
    #endregion

    #region Super Fox

    public virtual PlayerState? Super => null;

    /// <summary>
    /// Only types that can go super act. StopAllTheThings runs first; when not yet super, the super
    /// state is ended keeping the player state and the current State is cached for later restoring.
    /// </summary>
    public void SuperFox()
    {
      if(!Type.HasValue || !Type.Value.CanSuper())
      {
        return;
      }

      StopAllTheThings();
      if(!IsSuper)
      {
        Core.GameState.Super.End(SuperState.EndType.KeepPlayerState, true);
      }

      if(!IsSuper)
      {
        Core.GameState.Super.CachedState = State;
      }
    }

    /// <summary>
    /// Pushes the invincibility music, tagged Super so StopSuperFox and the slow phase can pop back
    /// to base, only in Game mode.
    /// </summary>
    public static void PlaySuperMusic(Mode mode)
    {
      if(mode is Game)
      {
        Audio.PushMusic(Assets.Get<Music>(AssetType.MusInvincible), true, MusicTag.Super);
      }
    }

    /// <summary>
    /// Maps the next LFSR value to a pitch around basePitch: fraction = Shift/64, result = base +
    /// (fraction − 0.5) × scalar, so a Shift of 48 gives 1 + 0.25 × 0.2 = 1.05.
    /// </summary>
    public static double GetRandomPitch(double basePitch = 1, double scalar = 0.2)
    {
      var lfsrFraction = (double)PitchLfsr.Shift() / PitchLfsrPeriod;
      return basePitch + ((lfsrFraction - 0.5) * scalar);
    }

    /// <summary>
    /// Pops the super music only if super is active, ends super restoring the player state, plays
    /// the power animation toward the cached state if asked, then applies that state and the
    /// default palette.
    /// </summary>
    public void StopSuperFox(bool doEffects = true)
    {
      if(!Type.HasValue || !Type.Value.CanSuper())
      {
        return;
      }

      StopAllTheThings();
      if(IsSuper)
      {
        Audio.PopMusicTo(MusicTag.Base);
      }

      Core.GameState.Super.End(SuperState.EndType.RestorePlayerState, true);

      if(doEffects)
      {
        Hitstop.Stop(DefaultPowUpHitstop);

        var particle = ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticlePowerUp), new Vector2(X, Y - 1));
        particle.Value.Flags = ParticleFlags.PowerUp;

        AnimatePowUpDn(particle, false, State, Core.GameState.Super.CachedState);
      }

      ChangeState(Core.GameState.Super.CachedState, false);

      Pal = Palette.DefaultPalette;
    }

    #endregion

    #region Animation

    protected virtual AssetType? DanceSpriteAsset => null;

    /// <summary>
    /// Treats an active melee, the overworld sprite or the dance sprite as default animations;
    /// sprites not loaded count as absent.
    /// </summary>
    protected virtual bool IsDefaultAnim()
    {
      var overSprite = Assets.Has<ISprite>(OverworldSpriteAsset) ? Assets.Get<ISprite>(OverworldSpriteAsset) : null;

      var danceSprite = (DanceSpriteAsset.HasValue && Assets.Has<ISprite>(DanceSpriteAsset.Value)) ?
                        Assets.Get<ISprite>(DanceSpriteAsset.Value) : null;

      return MeleeAttack.Active || Sprite == overSprite || Sprite == danceSprite;
    }

    /// <summary>
    /// The larger of horizontal and depth speed, so diagonal motion does not raise the value.
    /// </summary>
    protected double GetSpeed() => Math.Max(Math.Abs(SpeedX), Math.Abs(SpeedZ));

    /// <summary>
    /// Bootie riders advance one frame every 1/60 s at a rate clamped to 0.1–0.2, so a speed of
    /// 0.03 gives 0.15 frames per tick; in the air the frame is pinned to 0 when SpeedY ≥ 0 and 1
    /// otherwise.
    /// </summary>
    protected bool AnimateBootie()
    {
      if(VehicleType == VehicleType.Bootie)
      {
        frame += Calc.Clamp(GetSpeed() * 5.0, 0.1, 0.2) * Time.GameElapsed.TotalSeconds * 60.0;
        if(!OnGround && !IsOverworldClone)
        {
          frame = SpeedY >= 0 ? 0 : 1;
        }

        return true;
      }

      return false;
    }
    #endregion

    #region New Properties

    public bool SpikeImmune { get; set; }

    /// <summary>
    /// Super dash, a bootie slam, wall sticking and being grabbed each lock out movement, entering
    /// and crouching.
    /// </summary>
    protected virtual bool CanTakeInput()
    {
      if(IsSuperCharge)
      {
        return false;
      }

      if((VehicleType == VehicleType.Bootie) && IsBootieSlam)
      {
        return false;
      }

      if(WallSticking || IsGrabbed)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Tracks the fly prompt and up-input state even when movement is locked, then moves;
    /// horizontal input, or any input on a top-down map, ends a butt slide unless crouching.
    /// </summary>
    public void Move(InputDirection dir, bool held)
    {
      if(ShowFlyPrompt)
      {
        reviveInputTime += Time.RealElapsed;
        if(reviveInputTime >= TimeSpan.FromSeconds(FlyPromptInputSeconds))
        {
          ShowFlyPrompt = false;
        }
      }

      // held false marks a new press and stamps upInputPressedTime.
      upInput = held ? InputType.Held : InputType.Up;
      if(!held)
      {
        upInputPressedTime = Time.Game;
      }

      if((dir == InputDirection.Up) && !held)
      {
        // Pressing up while swimming with advanced swim physics or flying arms the playfield-top
        // bonk.
        if(AdvanceSwimPhysics || Flying)
        {
          CanFlyingBonk = true;
        }
      }

      Move(dir);

      if(!IsCrouched && !WasForceCrouched)
      {
        if((dir == InputDirection.Left) || (dir == InputDirection.Right) ||
           ((Map != null) && (Map.Parent != null) && (Map.Parent.Topdown)))
        {
          ButtSliding = false;
        }
      }
    }

    /// <summary>
    /// Input is dropped entirely when CanTakeInput fails; otherwise its direction also goes into
    /// the frame's aggregate flags.
    /// </summary>
    public override void Move(InputDirection dir)
    {
      if(!CanTakeInput())
      {
        return;
      }

      AggregateInput(InputDirectionExtensions.ToAggregate(dir));
      base.Move(dir);
    }

    /// <summary>
    /// Jumping stays allowed during a bootie slam even though other input is locked. Releasing the
    /// button clears a pending vehicle exit jump.
    /// </summary>
    public override void Jump(bool held, JumpStyle style = JumpStyle.Default)
    {
      if(!CanTakeInput() && !IsBootieSlam)
      {
        return;
      }

      if(isVehicleExitJump && !held)
      {
        isVehicleExitJump = false;
      }

      ButtSliding = false;
      base.Jump(held, style);
    }

    /// <summary>
    /// A successful enter cancels melee, super dash and slam.
    /// </summary>
    public override bool Enter(bool held)
    {
      if(!CanTakeInput())
      {
        return false;
      }

      if(base.Enter(held))
      {
        StopAllTheThings();
        return true;
      }

      return false;
    }

    public virtual void MeleeAttackEnded(MeleeAttackInst attack)
    {

    }

    public virtual Entity Attack(bool held) => null;

    /// <summary>
    /// On a bootie in the air, releasing crouch after at least DustTicks out-of-water frames starts
    /// a slam coroutine, or restarts an ended one by setting resetSlam; otherwise crouching goes to
    /// the base unless a melee is active or input is locked.
    /// </summary>
    public override bool Crouch(bool held)
    {
      if(Flying)
      {
        return false;
      }

      if((VehicleType == VehicleType.Bootie) && !OnGround && !held && !InLiquid && (OutOfWaterFrames >= DustTicks))
      {
        if(slam == null || slam.Status == CoStatus.Dead)
        {
          slam = Coroutine.Create<int>(BootieSlam(), false);
        }
        else if(slamEnded)
        {
          resetSlam = true;
        }
      }
      else if(!MeleeAttack.Active && CanTakeInput())
      {
        return base.Crouch(held);
      }

      return false;
    }

    /// <summary>
    /// Ignored while wall sticking, when immune to the grabber, or while another grab is
    /// unfinished. Otherwise the player stops, loses physics and collision, and Update keeps
    /// placing them on the grabber.
    /// </summary>
    public void GrabbedBy(IGrabber grabber)
    {
      if(WallSticking)
      {
        return;
      }

      if(IsImmuneTo(grabber as Entity))
      {
        return;
      }

      if((this.grabber != null) && !this.grabber.IsFinishedGrabbing(this))
      {
        return;
      }

      this.grabber = grabber;
      Emote(EmoteAnim.Tired);

      StopAllTheThings();

      ApplyPhysics = false;
      CanCollide = false;

      SpeedY = SpeedZ = SpeedX = 0;
    }

    /// <summary>
    /// Update calls this every frame the player is not grabbed; physics, collision and a 3 s
    /// immunity come back only when a grabber entity was set.
    /// </summary>
    public void StopGrab()
    {
      if(grabber is Entity ent)
      {
        AddImmunity(ent, TimeSpan.FromSeconds(3));
        ApplyPhysics = true;
        CanCollide = true;
      }

      grabber = null;
    }

    public MeleeAttackInst MeleeAttack { get; set; }

    public bool CanWallStick { get; protected set; }

    public void CancelMeleeAttack() => MeleeBase.CancelMeleeAttack(this);

    public void Melee(Rectangle hurtboxPixels, int hitstopFrames, MeleeAttackFlags flags,
                      int animSlot = 0, double animSpeed = 1.0)
    {
      MeleeBase.Melee(this, hurtboxPixels, hitstopFrames, flags, animSlot, animSpeed);
    }

    public bool WallStickImmunity => WallSticking;
    public bool WallSticking { get; protected set; }

    /// <summary>
    /// Wall sticking needs an active wall-stick melee, permission from the last landing, no nearby
    /// liquid, being airborne and a side-view map. It scans the near edge of the attack box and its
    /// neighbour one unit inward for a blocking tile, stopping if a non-stickable tile is found,
    /// and rejects the stick if any entity overlaps the box.
    /// </summary>
    public bool TryWallStick()
    {
      var mySpriteHeight = (Sprite != null) ? Sprite.SizeY : 1;
      var liquidType = Physics.GetLiquidEnv(this, mySpriteHeight / 2);

      if(!MeleeAttack.Active ||
         !MeleeAttack.Flags.HasFlag(MeleeAttackFlags.Wallstick) ||
         !CanWallStick ||
         InLiquid ||
         liquidType != LiquidType.None ||
         OnGround ||
         Map == null ||
         (Map.Parent != null && Map.Parent.Topdown))
      {
        return false;
      }

      var melee = MeleeAttackInst.GetWallStickBox(
        MeleeAttack.TranslateHurtbox(Position));

      // Find a block to wallstick to.
      var foundBlock = false;
      var blockPos = (PointF)Point.Zero;

      // Offset our near side a little so our attack can't end up reaching
      // a wall stick even if it doesn't quite touch it
      var maxY = melee.Top;
      // dx 0 checks the box's near edge and dx 1 one unit further in: for a facing-left (Mirror)
      // box with Right 7.3 that is columns 7 and 6.
      for(var dx = 0; dx < 2; dx++)
      {
        var nearSide = Mirror ? melee.Right : melee.Left;
        nearSide += Mirror ? -dx : dx;

        for(var j = 0; j < Map.ActiveLayers.Count; j++)
        {
          var layer = Map.ActiveLayers[j];
          // Skips coin layers, layers without tiles, and layers that have a Runtime.
          if(!(layer.IsCoinLayer || (layer.Tiles == null) || (layer.Runtime != null)))
          {
            // Check for block layers that are touching us. Only consider
            // blocks within the area we're standing in.
            var nearLeft = (int)Math.Floor((nearSide - layer.Offset.X) + 0.0001);
            var maxTop = (int)Math.Floor((maxY - layer.Offset.Y) + 0.0001);
            if(layer.Area.Contains(nearLeft, maxTop))
            {
              // Ignore blocks that don't have wallsticking enabled.
              var tileID = layer.Tiles[nearLeft - layer.Area.Left,
                                      maxTop - layer.Area.Top].ID;
              if(tileID != default)
              {
                var info = Map.GetTile(tileID);
                if(!info.IsBlank)
                {
                  if(!info.CanWallStick(Map))
                  {
                    // Prevent getting wallstick assist from overlapping
                    // with a non-wallstickable tile, see boss 2
                    return false;
                  }
                  else if(layer.Blocks)
                  {
                    // Records the tile's top-left in map units, so layer offsets are added back.
                    foundBlock = true;
                    blockPos = new PointF(nearLeft + layer.Offset.X,
                                          maxTop + layer.Offset.Y);
                    break;
                  }
                }
              }
            }
          }
        }

        if(foundBlock)
        {
          break;
        }
      }

      if(!foundBlock)
      {
        return false;
      }

      // Check if we would collide with any entities; if so, don't wallstick
      var box = Rectangle.FromLTRB(
        (int)Math.Floor(melee.Left),
        (int)Math.Floor(melee.Top),
        (int)Math.Ceiling(melee.Right),
        (int)Math.Ceiling(melee.Bottom));
      // Only entity overlaps that intersect the exact wall-stick box cancel the stick; tile hits
      // are ignored here.
      var collisions = Physics.GetCollisions(Map, box, this, true, (float)Z);
      foreach(var overlap in collisions)
      {
        if((overlap.TileID == TileID.EntityID) && melee.Intersects(overlap.Rect))
        {
          return false;
        }
      }

      WallStick(blockPos);

      return true;
    }

    /// <summary>
    /// Sticks to the block at blockPos (its top-left, in tiles): the player stops against its
    /// near side with collision off, and the stick lasts while the attack's emote plays.
    /// </summary>
    void WallStick(PointF blockPos)
    {
      var halfWidth = ((Sprite != null) ? Sprite.SizeX : 1) / 2.0;
      // Puts the sprite's edge against the block: a block at X 10 with sprite width 1 yields X 9.5
      // when facing right, or 11.5 when Mirror because the block's far side is at 11.
      X = Mirror ? blockPos.X + 1 + halfWidth : blockPos.X - halfWidth;
      SpeedX = SpeedY = 0;
      CanCollide = false;
      WallSticking = true;
      wallStickTime = Time.Game;
      // The emote uses the attack's slot, raised to at least 1, and its speed; Update ends the
      // stick when it stops or freezes, or after WallStickTimeoutSeconds.
      Emote(new EmoteAnim(Math.Max(1, MeleeAttack.AnimSlot), MeleeAttack.AnimSpeed));
    }

    /// <summary>
    /// Lifts the player 0.625 up before turning collision back on, then cancels the attack.
    /// </summary>
    public void FinishWallStick()
    {
      WallSticking = false;
      Y -= 0.625;
      CanCollide = true;

      CancelMeleeAttack();
    }

    public bool IsGrabbed => (grabber != null) && !grabber.IsFinishedGrabbing(this);

    /// <summary>
    /// Caps live projectiles at MaxProjectiles per owner, counting only entities whose type is
    /// exactly TProjectile. Fires in the movement direction or, when standing, the facing
    /// direction, spawning 0.25 ahead and 0.5 above the position.
    /// </summary>
    public Entity Shoot<TProjectile, TProjectileFactory>(TProjectileFactory factory)
      where TProjectile : IOwnedProjectile where TProjectileFactory : IProjectileFactory
    {
      if(Map != null)
      {
        var currCount = (from e in Map.Entities
                         where e.GetType() == typeof(TProjectile)
                         where ((IOwnedProjectile)e).Owner == this
                         select e).Count();
        if(currCount >= MaxProjectiles)
        {
          return null;
        }
      }

      var dir = MoveDir;
      if(MoveDir == 0)
      {
        dir = Mirror ? -1 : 1;
      }

      var proj = factory.MakeProjectile(this, new Vector2(X + (0.25 * dir), Y - 0.5));
      if(proj == null)
      {
        return null;
      }
      proj.Z = Z;
      if(dir < 0)
      {
        proj.Flip();
      }
      Core.SpawnEntity(proj);

      Audio.PlaySound(AssetType.SfxShoot);
      Shooting = true;
      return proj;
    }

    public override bool Flying => VehicleType == VehicleType.Cloud;

    #region Vehicles

    public IVehicle Vehicle { get; set; }

    public VehicleType VehicleType => Vehicle != null ? Vehicle.Type : VehicleType.None;

    public override bool ReducedJumpGravity => base.ReducedJumpGravity || bootieGravity;

    public override bool ShouldCameraRecenter => base.ShouldCameraRecenter || bootieGravity;

    /// <summary>
    /// The boarded entity is marked dead and kept out of the pool so it can be respawned on exit.
    /// Vehicles that persist are recorded in the game state, which RestoreNonCutsceneState uses to
    /// recreate them.
    /// </summary>
    public virtual void EnterVehicle(Entity ent)
    {
      StopSuperCharge();

      var vehicle = ent as IVehicle;
      if(vehicle == null)
      {
        Console.WriteLine("Error in EnterVehicle, entity didn't implement IVehicle");
        return;
      }

      Vehicle = vehicle;
      CancelMeleeAttack();

      ent.Dead = true;
      ent.DoNotReturnToPool = true;

      SetSprite(Vehicle.GetSprite(State, this) ?? Sprite);

      Vehicle.OnEnter(this);

      if(!CanCrouch)
      {
        IsCrouched = false;
      }

      if(Vehicle.Persists)
      {
        PlayerVehicle = new VehicleState(Vehicle.GetType(), Vehicle.GetVehicleData());
      }
      else
      {
        PlayerVehicle = default;
      }
    }

    /// <summary>
    /// A press while riding exits the vehicle and arms an exit jump; a later call with that flag
    /// set issues a held jump, so holding the button carries into it. Held presses and being on
    /// foot return false.
    /// </summary>
    protected bool VehicleSpecial(bool held)
    {
      if(isVehicleExitJump)
      {
        Jump(true, JumpStyle.Default);
      }

      if(VehicleType == VehicleType.None || held)
      {
        return false;
      }

      CancelMeleeAttack();
      ExitVehicle(true);
      isVehicleExitJump = true;

      return true;
    }

    public void ExitAndDespawnVehicle() => _ExitAndDespawnVehicle();

    // Returns the result of prevVehicle.OnExit for dev use
    // You should use ExitAndDespawnVehicle() instead
    protected bool _ExitAndDespawnVehicle()
    {
      var prevVehicle = Vehicle;

      // Only entities which call IVehicle.OnExit should call this method!

      CancelMeleeAttack();
      Vehicle = null;
      bootieGravity = false;
      PlayerVehicle = default;
      ShowFlyPrompt = false;

      return prevVehicle?.OnExit(this) ?? false;
    }

    public virtual void ExitVehicle(bool jump)
    {
      if(VehicleType == VehicleType.None)
      {
        return;
      }

      var prevVehicle = Vehicle;
      var breakVehicle = _ExitAndDespawnVehicle();

      if(prevVehicle != null)
      {
        // The released vehicle reappears at the player's position plus its ExitOffset, facing
        // opposite, with the player's velocity; immunity stops Touch from boarding it again at
        // once.
        if((prevVehicle is Entity ent) && breakVehicle)
        {
          // Add the entity that was being riden to the map
          ent.Dead = false;
          ent.Face(Mirror ? Direction.Right : Direction.Left);
          ent.SpeedY = ent.SpeedZ = ent.SpeedX = 0;
          ent.Pos3D = Pos3D;
          ent.Position += prevVehicle.ExitOffset;
          ent.SpeedX = SpeedX;
          ent.SpeedY = SpeedY;
          ent.SpeedZ = SpeedZ;

          Core.SpawnEntity(ent);
          AddImmunity(ent);
        }
      }

      // Calls Jump and then DoJump so the exit launches at once without waiting for the input
      // path.
      if(jump)
      {
        Jump(false, JumpStyle.Default);
        DoJump();
      }
    }
    #endregion

    #region Bootie Slam

    /// <summary>
    /// A slam is live while the coroutine exists and has not died, and either has not ended or has
    /// a restart pending.
    /// </summary>
    public bool IsBootieSlam
    {
      get
      {
        if((slam == null) || (slam.Status == CoStatus.Dead) ||
           (slamEnded && !resetSlam))
        {
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// Each pass hovers with gravity off for 0.25 s, then drops with gravity 2.0 and SpeedY 0.13225
    /// until grounded, playing sound, particles and shake on a dry landing. Entering liquid ends it
    /// early. Without a restart it ends the slam and idles until Crouch sets resetSlam, then loops.
    /// </summary>
    IEnumerable<int> BootieSlam()
    {
      while(true)
      {
        slamEnded = false;
        resetSlam = false;
        MoveDir = 0;
        SpeedX = 0;
        GravityScalar = 0;
        // SpeedY is zeroed after each resume so the hover holds position.
        var time = Time.Game;
        while(!slamEnded && (Time.Game - time < TimeSpan.FromSeconds(0.25)))
        {
          SpeedY = 0;
          yield return 1;

          if(InLiquid)
          {
            slamEnded = true;
          }
        }

        if(!slamEnded)
        {
          GravityScalar = 2.0;
          SpeedY = 0.13225;
          while(!slamEnded && !OnGround)
          {
            yield return 1;

            if(InLiquid)
            {
              slamEnded = true;
            }
          }

          if(!slamEnded && !InLiquid)
          {
            Audio.PlaySound(AssetType.SfxSlam, 2);
            Core.SpawnParticle(AssetType.ParticleSlam, Position,
                              Palette.DefaultPalette);
            Core.Shake.Start(1.5f, Core.CamShakeFrequency, TimeSpan.FromSeconds(20.0 / 60.0));
          }
        }

        if(!resetSlam)
        {
          EndBootieSlam();
          // Wait until the slam is restarted.
          while(true)
          {
            yield return 0;

            if(resetSlam)
            {
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Restores the type's default gravity and flags the slam as over; the coroutine itself keeps
    /// idling.
    /// </summary>
    void EndBootieSlam()
    {
      GravityScalar = DefaultGrav;
      slamEnded = true;
    }

    public StompEventInfo GetStompEventInfo() =>
      new StompEventInfo(this, JumpStyle, VehicleType, IsBootieSlam);

    #endregion

    #region Super Charge

    /// <summary>
    /// Runs first in Update. The dash stays active only while its input was reported since the last
    /// Update, since Update clears superCharge.Input at the end. The super form lasts
    /// SuperFoxDuration: at 9 s the music drops to base and at 12 s it ends, unless a dash is still
    /// running.
    /// </summary>
    protected void UpdateSuperCharge()
    {
      if(Dead)
      {
        superCharge.Active = false;
        superCharge.Input = false;
        return;
      }

      if(!superCharge.Input)
      {
        superCharge.Active = false;
      }

      if(!IsSuperCharge && (superCharge.RemainingTime > TimeSpan.Zero))
      {
        StopSuperCharge();
      }

      if(IsSuper)
      {
        Core.GameState.Super.SuperFoxTime += Time.GameElapsed;
        if((Core.GameState.Super.SuperFoxTime.TotalSeconds >= SuperFoxDuration - SuperFoxSlowSeconds) &&
           !Core.GameState.Super.SuperFoxSlow)
        {
          Core.GameState.Super.SuperFoxSlow = true;
          Audio.PopMusicTo(MusicTag.Base);
        }

        if((Core.GameState.Super.SuperFoxTime.TotalSeconds >= SuperFoxDuration) &&
           !IsSuperCharge)
        {
          StopSuperFox(true);
        }
      }

      if(IsSuperCharge)
      {
        // While dashing, gravity is off and horizontal speed is the max acceleration at
        // KiSpeedRunScalar × 1.5 in the facing direction, for SuperChargeSeconds.
        var accel = Physics.GetMaxAccel(this, KiSpeedRunScalar *
                                                      SuperChargeSpeedScalar);
        Ground(false, false);
        GravityScalar = 0.0;
        SpeedY = 0.0;
        SpeedX = Mirror ? -accel : accel;
        superCharge.RemainingTime -= Time.GameElapsed;
        if(!IsSuperCharge)
        {
          StopSuperCharge();
        }
      }
    }

    /// <summary>
    /// Does nothing outside the super form. Otherwise it resets gravity and clamps horizontal speed
    /// to the non-dash maximum.
    /// </summary>
    public void StopSuperCharge()
    {
      if(!IsSuper)
      {
        return;
      }

      GravityScalar = DefaultGrav;
      superCharge.RemainingTime = TimeSpan.Zero;

      // Clamp movement speed to max speed without SuperCharge
      var accel = Physics.GetMaxAccel(this, KiSpeedRunScalar);
      SpeedX = Calc.Clamp(SpeedX, -accel, accel);
    }

    /// <summary>
    /// A held input only keeps an existing dash alive; a fresh press spends the single charge Land
    /// restores, starts a 0.5 s dash and fills ki speed without replaying its sound.
    /// </summary>
    public void SuperCharge(bool held)
    {
      if(held)
      {
        superCharge.Input = true;
        return;
      }

      if(superCharge.RemainingCharges > 0)
      {
        superCharge.RemainingCharges--;

        CancelMeleeAttack();

        superCharge.Input = true;
        superCharge.Active = true;
        superCharge.RemainingTime = TimeSpan.FromSeconds(SuperChargeSeconds);

        ForceMaxKiSpeed(false);

        Audio.PlaySound(AssetType.SfxDash, 2);
      }
    }

    /// <summary>
    /// Active and with time left; the time runs out through UpdateSuperCharge.
    /// </summary>
    public bool IsSuperCharge => superCharge.Active && (superCharge.RemainingTime.Ticks > 0);
    #endregion

    /// <summary>
    /// Order matters: the dash and run scalar update first, then vehicle, revive, grab, slam and
    /// wall stick, then ki speed and wall-slide timers before base.Update moves the player.
    /// Afterwards come boot hops, invulnerability and timers, state updates, and clearing the dash
    /// input for the next frame.
    /// </summary>
    public override void Update()
    {
      var wasSliding = ButtSliding;
      var prevMirror = Mirror;

      UpdateSuperCharge();

      // The decayed value becomes GetRunScalar's floor, so it drops 1/2.5 per second unless ki
      // speed is higher.
      lastRunSpeedScalar -= Time.GameElapsed.TotalSeconds / SpeedDecayScalar;
      lastRunSpeedScalar = GetRunScalar(false);

      // A revive cloud is managed by its flicker and despawn timers instead of the vehicle update.
      if(Vehicle is Cloud cloud && cloud.IsReviveCloud)
      {
        if(ShowFlyPrompt)
        {
          reviveCloudFlickerTime += Time.GameElapsed;
          reviveCloudDespawnTime += Time.GameElapsed;
        }

        if((reviveCloudFlickerTime > TimeSpan.Zero) && (Time.Game >= reviveCloudFlickerTime))
        {
          reviveCloudFlickerTime = TimeSpan.Zero;
          cloud.Flicker();
        }

        if((reviveCloudDespawnTime > TimeSpan.Zero) && (Time.Game >= reviveCloudDespawnTime))
        {
          ExitVehicle(false);
          reviveCloudDespawnTime = TimeSpan.Zero;
        }
      }
      else if(Vehicle != null)
      {
        Vehicle.Update(this);
      }

      if(revived)
      {
        CheckReviveCollisions();
      }

      if(IsGrabbed)
      {
        SetCarriedEntityPosition(grabber as Entity, this, false);
      }
      else
      {
        StopGrab();
      }

      if(IsBootieSlam)
      {
        // Resumes the slam coroutine once per frame; when it is missing, finished or dies on this
        // resume the slam ends.
        if((slam == null) || (slam.Status == CoStatus.Dead) || (slamEnded && !resetSlam) ||
           (slam.Resume(null).Status == CoStatus.Dead))
        {
          EndBootieSlam();
        }
      }

      if(WallSticking)
      {
        // The stick ends when the emote stops or freezes, or after WallStickTimeoutSeconds; until
        // it begins, a wall-stick melee gets WallStickGraceTime (0.15 s) after it starts to find a
        // wall.
        if((!IsEmoting ||
            IsEmotePermaFrozen || ((Time.Game - wallStickTime).TotalSeconds > WallStickTimeoutSeconds)))
        {
          FinishWallStick();
        }
      }
      else if(MeleeAttack.Active &&
              MeleeAttack.Flags.HasFlag(MeleeAttackFlags.Wallstick) &&
              (Time.Game < MeleeAttack.StartTime + TimeSpan.FromSeconds(WallStickGraceTime)))
      {
        TryWallStick();
      }

      // Update ki speed
      if(Running && (OnGround || bootieGravity) && !Flying && !InLiquid &&
         (MoveDir != 0) && (Math.Abs(SpeedX) >= Physics.GetMaxAccel(this, base.GetRunScalar(false)) * 0.9))
      {
        kiSpeed = Calc.Clamp(kiSpeed + (Time.GameElapsed.TotalSeconds * KiSpeedPerSecond), 0.0, 1.0);
      }
      // Loses ki speed regardless of running state on ground
      else if(OnGround || InLiquid || bootieGravity || Flying)
      {
        kiSpeed = Calc.Clamp(kiSpeed - (Time.GameElapsed.TotalSeconds * KiSpeedPerSecond), 0.0, 1.0);
      }

      var lastMove = MoveDir;

      if(OnGround)
      {
        WallSlideDirection = 0;
      }

      // Each airborne wall-slide frame extends the coyote window and adds to the slide time used
      // by GetWallSlideSpeed.
      if(WallSliding && !OnGround)
      {
        wallJumpTimeout = Time.Game + Entity.WallJumpCoyoteTime;
        lastWallSlideDirection = WallSlideDirection;
        wallSlideDuration += Time.GameElapsed;
      }

      base.Update();

      if(VehicleType == VehicleType.Bootie)
      {
        // A bootie rider moving on the ground hops every grounded frame: a small upward push, plus
        // the anchor's upward motion, with reduced gravity and a coyote timeout lasting
        // BootieCoyoteTime.
        if(OnGround && !Jumping)
        {
          if((lastMove != 0) && !(Anchor is ISpring))
          {
            // do boot due to moving while grounded (w/ on-ground coyote frames)
            {
              // Pitch varies by up to ±0.175 around 1.0.
              var pitch = 1.0 + (((Audio.Random.NextDouble() - 0.5) * 0.35));
              Audio.PlaySound(AssetType.SfxBoot, 1, pitch);
              double vdelta = 0.0;
              if((Anchor != null) && (Anchor.AnchorMovement.Y < 0.0))
              {
                vdelta = Anchor.AnchorMovement.Y;
              }
              SpeedY = -BootieWalkJumpForce + vdelta;
              SetJumpAnchorSpeed(force: true);
              bootieStartY = Y;
              bootieStartZ = Z;
              bootieGravity = true;
              bootieCoyoteTime = Time.Game + BootieCoyoteTime;
              TrySetCoyoteTimeout(bootieCoyoteTime);
            }
          }
        }
      }

      if(Invulnerable && (Time.Game >= invulTimeout))
      {
        Invulnerable = false;
      }

      // A tracked jump sound is cut once the player stops rising, outside liquid.
      if((jumpSound != null) && (jumpSound.State == AudioState.Playing) &&
         (SpeedY >= 0) && !InLiquid)
      {
        jumpSound.Stop();
        jumpSound = null;
      }

      if(Time.Game >= bootieCoyoteTime)
      {
        bootieGravity = false;
      }

      // Stores the X where the player first went below the map bottom, and resets it to NaN once
      // they are back inside.
      if(!Dying)
      {
        if(Y >= Map.Height)
        {
          if(double.IsNaN(DeathPitX))
          {
            DeathPitX = X;
          }
        }
        else
        {
          DeathPitX = double.NaN;
        }
      }

      if(!Dying && !Dead)
      {
        ProcessStateUpdate();
      }

      superCharge.Input = false;

      // Plays the ki-speed sound once when sprinting starts; it re-arms only once ki speed falls
      // below 0.975 × 0.85 ≈ 0.829.
      if(Sprinting)
      {
        if(!kiSpeedAudioPlayed)
        {
          kiSpeedAudioPlayed = true;
          Audio.PlaySound(AssetType.SfxKiSpeed, 0.7);
        }
      }
      else if(kiSpeed < (SprintThreshold * 0.85))
      {
        kiSpeedAudioPlayed = false;
      }

      // Keeps the facing fixed while a butt slide continues from the last frame.
      if(ButtSliding && wasSliding)
      {
        Mirror = prevMirror;
      }

      if(IsSuper)
      {
        Achievement.SuperFoxThisLevel = true;
      }
    }

    /// <summary>
    /// Counts ticks only while visible; every DustTicks ticks it may spawn a ground dust puff,
    /// varied by dustIndex through a 0–5 jiggle that picks its animation and shifts it sideways
    /// toward the direction of motion.
    /// </summary>
    public override void OnPhysicsTick(TimeSpan elapsed)
    {
      if(Visible)
      {
        dustTicks++;
        if(dustTicks >= DustTicks)
        {
          dustTicks %= DustTicks;

          dustIndex++;

          var shouldMakeDust = ShouldMakeDust();
          if(OnGround && shouldMakeDust && !InLiquid && !Flying)
          {
            // Yeah, this dust positioning stuff is kind of dumb
            var jiggle = (dustIndex * 16901) % 6;
            var part = Core.SpawnParticle(AssetType.ParticleDust, Position + (GetJiggleVector(dustIndex) / 16.0) +
                                          new Vector2(0, 0.0625));
            part.Value.Animation = (AnimType)(128 + jiggle);
            part.Value.Mirror = SpeedX < 0.0;
            part.Value.Position += new Vector2(3.0 * jiggle, (jiggle / 6.0) * 4.0) *
                                   new Vector2(part.Value.Mirror ? -0.0625 : 0.0625, 0.0625);
          }
        }
      }
    }

    /// <summary>
    /// Checks if the player should be kicking up dust particles during a movement.
    /// </summary>
    protected virtual bool ShouldMakeDust()
    {
      // trigger dust at either sprinting or reaching a certain percentage
      // of maximum speed during sliding

      var makeDust = Sprinting;

      if(Skidding && Math.Abs(SpeedX) >= Physics.GetMaxAccel(this, RunSpeedScalar) * 0.75)
      {
        makeDust = true;
      }

      if(ButtSliding && Math.Abs(SpeedX) >= Physics.GetMaxAccel(this, RunSpeedScalar) * 0.4)
      {
        makeDust = true;
      }

      return makeDust;
    }

    /// <summary>
    /// A boot hop keeps the ground collision box even in the air.
    /// </summary>
    protected override bool ShouldUseGroundCollisionBox() =>
      OnGround || ((VehicleType == VehicleType.Bootie) && bootieGravity);

    public double KiSpeed => kiSpeed;

    public virtual double KiSpeedRunScalar => DefaultKiSpeedRunScalar;

    public virtual double KiSpeedPerSecond => DefaultKiSpeedPerSecond;

    public virtual double SprintThreshold => DefaultSprintThreshold;

    /// <summary>
    /// Sprinting starts the moment ki speed reaches the threshold.
    /// </summary>
    public override bool Sprinting => kiSpeed >= SprintThreshold;

    public override double GetRunScalar(bool upDown = false)
    {
      return GetRunScalar(1.0, upDown);
    }

    /// <summary>
    /// Up/down movement uses the base scalar. Otherwise ki speed below the threshold adds up to 35%
    /// of the gap to KiSpeedRunScalar, and at the threshold gives it in full. With a base of 1.0
    /// and kiSpeed 0.5 this is 1.0 + 0.856 × 0.35 × 0.5 / 0.975 ≈ 1.154. The decaying
    /// lastRunSpeedScalar acts as a floor.
    /// </summary>
    public double GetRunScalar(double kiSpeedScalar, bool upDown = false)
    {
      if(upDown)
      {
        return base.GetRunScalar(upDown);
      }

      var run = base.GetRunScalar(false);
      var speedLerp = Calc.Clamp(kiSpeed * kiSpeedScalar, 0.0, 1.0);
      var diff = (KiSpeedRunScalar - run) * 0.35 * Math.Min(speedLerp, SprintThreshold) / SprintThreshold;
      var finalSpeed = speedLerp >= SprintThreshold ? KiSpeedRunScalar : (run + diff);
      if(lastRunSpeedScalar > finalSpeed)
      {
        finalSpeed = lastRunSpeedScalar;
      }

      return finalSpeed;
    }

    /// <summary>
    /// Setting the played flag unless audio is requested stops Update from playing the ki-speed
    /// sound for this forced fill.
    /// </summary>
    public void ForceMaxKiSpeed(bool playAudio = false)
    {
      kiSpeed = 1.0;
      if(!playAudio)
      {
        kiSpeedAudioPlayed = true;
      }
    }

    public void SetKiSpeed(double value)
    {
      kiSpeed = Calc.Clamp(value, 0.0, 1.0);
    }

    public override bool ApplyMovementPhysics => true;

    public override int Points => 0;

    /// <summary>
    /// Cancels melee, the super dash and any slam; cutscenes, grabs, entering and super changes all
    /// call it.
    /// </summary>
    public virtual void StopAllTheThings()
    {
      CancelMeleeAttack();
      StopSuperCharge();

      if(IsBootieSlam)
      {
        EndBootieSlam();
      }
    }

    /// <summary>
    /// The dash gliding frame, grabbed falling frame and butt-slide frame take priority over the
    /// base frame choice.
    /// </summary>
    protected override ISpriteFrame GetTex()
    {
      if(IsSuper && IsSuperCharge)
      {
        return Sprite.GetGliding(animState, false);
      }
      else if(IsGrabbed)
      {
        return Sprite.GetFalling(animState, Carrying);
      }
      else if(ButtSliding)
      {
        return Sprite.GetButtSlide(animState, Carrying);
      }

      return base.GetTex();
    }

    protected override IVehicle GetVehicle() => Vehicle;

    protected override bool GetButtSlide(out ISpriteFrame tex)
    {
      if(!ButtSliding)
      {
        tex = null;
        return false;
      }

      tex = Sprite.GetButtSlide(animState, Carrying);
      return true;
    }

    /// <summary>
    /// A revive cloud suppresses the dying frame.
    /// </summary>
    protected override bool GetDyingTex(out ISpriteFrame tex)
    {
      if(Vehicle is Cloud cloud && cloud.IsReviveCloud)
      {
        tex = null;
        return false;
      }
      return base.GetDyingTex(out tex);
    }

    public override void ResetAnimation()
    {
      if(MeleeBase.ShouldResetAnim(this))
      {
        base.ResetAnimation();
      }
    }

    public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
    {
      base.Render(batch, pos, order);

      if(Vehicle != null)
      {
        Vehicle.OnRenderOccupant(this, batch, pos, order);
      }
    }

    public virtual void RenderSpecialUI(SpriteBatch batch, Vector2 pos) { }

    protected override void SetCarriedEntityPosition(bool hadPickupInput)
    {
      using(MeleeBase.MeleeMirrorOverride(this))
      {
        base.SetCarriedEntityPosition(hadPickupInput);
      }
    }

    /// <summary>
    /// Saves gravity and speed scalars for Revive. Among the revive areas containing the death
    /// position, the last one in Map.SpecialAreas supplies the anchor name and Y.
    /// </summary>
    public override void Die(bool fade)
    {
      gravScalarOnDeath = GravityScalar;
      speedScalarOnDeath = SpeedScalar;
      base.Die(fade);

      // Find and save the revive anchor and position in its corresponding area, if any
      if(Map != null)
      {
        foreach(var entry in Map.SpecialAreas)
        {
          if(entry is ReviveAnchorArea valid)
          {
            if(valid.Area.Contains(Position))
            {
              ReviveAnchor = valid.EntityName;
              ReviveY = valid.YCoord;
            }
          }
        }
      }

      StopGrab();
    }

    /// <summary>
    /// Brings back the saved scalars and schedules the revive cloud: 2 s invulnerability, then
    /// flicker after another 2.5 s for arcade revives or 0.5 s otherwise, then exit 3.5 s or 1.5 s
    /// later. Non-arcade revives also show the fly prompt.
    /// </summary>
    public virtual void Revive(SecondChanceType secondChance)
    {
      GravityScalar = gravScalarOnDeath;
      SpeedScalar = speedScalarOnDeath;

      Dying = false;
      ApplyDeathPhysics = false;

      // Invulnerability timing, despawning
      invulTimeout = Time.Game + TimeSpan.FromSeconds(InvulTimeSeconds);
      reviveCloudFlickerTime = invulTimeout + (secondChance == SecondChanceType.ArcadeRevive ?
        TimeSpan.FromSeconds(SpeedDecayScalar) : TimeSpan.FromSeconds(0.5));
      reviveCloudDespawnTime = reviveCloudFlickerTime + (secondChance == SecondChanceType.ArcadeRevive ?
        TimeSpan.FromSeconds(3.5) : TimeSpan.FromSeconds(SuperChargeSpeedScalar));

      revived = true;

      if(secondChance != SecondChanceType.ArcadeRevive)
      {
        ShowFlyPrompt = true;
        reviveInputTime = TimeSpan.Zero;
      }
    }

    /// <summary>
    /// Turns collision back on once the player no longer overlaps anything at the 0.125 margin, and
    /// ends the revive check when collision is already on.
    /// </summary>
    protected void CheckReviveCollisions()
    {
      if(Dying || !revived)
      {
        return;
      }

      if(CanCollide)
      {
        revived = false;
        return;
      }

      if(!Physics.HasCollisions(this, 0.125))
      {
        CanCollide = true;
        revived = false;
      }
    }

    /// <summary>
    /// Cancels the revive cloud timers and gives 20 s of invulnerability; non-arcade revives also
    /// reset to the default state with an immediate sprite change.
    /// </summary>
    public virtual void ReviveInvuln(SecondChanceType secondChance)
    {
      // cleanup
      revived = false;
      reviveCloudFlickerTime = reviveCloudDespawnTime = TimeSpan.Zero;

      // invuln until godmode/damage anything
      Invulnerable = true;
      invulTimeout = Time.Game + TimeSpan.FromSeconds(20.0);

      // undying
      Dead = false;
      deathFade = false;
      Alpha = 1.0;

      // not crouching
      IsCrouched = false;

      // reset to small fox state if not just arcade revive
      if(secondChance != SecondChanceType.ArcadeRevive)
      {
        ChangeStateDefault(immediate: true);
      }
    }

    protected virtual bool CanStomp(IDamageSource source) =>
      VehicleType != VehicleType.Cloud;

    /// <summary>
    /// Halves horizontal speed and swaps to the type's overworld sprite, or Yuzu's when that asset
    /// is not loaded.
    /// </summary>
    public virtual void MakeOverworld()
    {
      SpeedScalar = new SpeedScalar(0.5, 1.0);

      SetSprite(Assets.Get<ISprite>((Assets.Has<ISprite>(OverworldSpriteAsset) ?
                OverworldSpriteAsset : AssetType.YuzuOverworldSprite)));
    }

    public Vector2 OverworldOffset
    {
      get
      {
        if(Sprite != null)
        {
          // Places the anchor at half the sprite width and one unit down; without a sprite it is
          // zero.
          return new Vector2(Sprite.SizeX / 2.0, 1.0);
        }

        return Vector2.Zero;
      }
    }

    ZoneDestination IOverworldEnt.Level => default;

    public virtual bool OnCollideH(RectangleF rect, Direction blockDirection) => false;
    #endregion

    #region IMeleeAttacker

    AnimState IMeleeAttacker.AnimState => animState;

    bool IMeleeAttacker.Mirror
    {
      get => Mirror;
      set => Mirror = value;
    }
    #endregion

    #region Properties

    #region Sprite stuff

    protected virtual double TransformSpriteBeginTime => DefaultTransformSpriteBeginTime;

    protected virtual double TransformSpriteEndTime => DefaultTransformSpriteEndTime;

    #endregion

    #region Abstract Type-Dependent properties

    public virtual int VictoryEmote => (int)EmoteAnim.Heart;

    public virtual double VictoryAnimSpeed => 1.0;
    #endregion

    #region Camera stuff

    public override double CameraRecenterY
    {
      get
      {
        // During a boot hop the camera follows the hop's starting height plus depth change, so it
        // ignores each hop's bounce.
        if((VehicleType == VehicleType.Bootie) && bootieGravity)
        {
          return bootieStartY + (Z - bootieStartZ);
        }

        return base.CameraRecenterY;
      }
    }
    #endregion

    #region Physics stuff

    /// <summary>
    /// Where the player was last frame.
    /// </summary>
    public Vector3 LastPos { get; set; }

    public AggregateMovement Movement => movement;

    /// <summary>
    /// How much to slow down world time by if the player stomps this frame
    /// (For boss battles).
    /// </summary>
    public double TimeSlow { get; set; }

    public double DeathPitX { get; protected set; }
    #endregion

    public InputType UpInput => upInput;

    /// <summary>
    /// Whether to allow bonking the top of the playfield; only becomes true
    /// when flying or swimming.
    /// </summary>
    public bool CanFlyingBonk { get; set; }

    /// <summary>
    /// Whether the player should cancel their melee attack when they power down or lose a hit.
    /// </summary>
    public virtual bool CancelMeleeWhenPoweringDown => true;

    /// <summary>
    /// Whether the player should cancel their melee attack when they powerup.
    /// </summary>
    public virtual bool CancelMeleeWhenPoweringUp => true;

    /// <summary>
    /// Whether the player is stealthed.
    /// </summary>
    public virtual bool Stealthed => false;

    /// <summary>
    /// Whether the player is in full stealth mode.
    /// </summary>
    public virtual bool FullStealth => false;

    /// <summary>
    /// How long a player has been in full stealth.
    /// </summary>
    public virtual TimeSpan FullStealthTime => TimeSpan.Zero;

    #region Persistence convenience

    public bool HasState
    {
      get
      {
        if(Type.HasValue && (Core.GameState != null))
        {
          return Core.GameState.Players.ContainsKey(Type.Value);
        }

        return false;
      }
    }

    /// <summary>
    /// Players without a stored state read as YuzuFox, and assignments to them are dropped.
    /// </summary>
    public PlayerState State
    {
      get
      {
        if(!HasState)
        {
          return PlayerState.YuzuFox;
        }
        return Core.GameState.Players[Type.Value].State;
      }
      set
      {
        if(HasState)
        {
          Core.GameState.Players[Type.Value].State = value;
        }
      }
    }

    /// <summary>
    /// Backs the saved vehicle that EnterVehicle records and RestoreNonCutsceneState recreates;
    /// without a stored state it reads as default and ignores writes.
    /// </summary>
    public VehicleState PlayerVehicle
    {
      get
      {
        if(!HasState)
        {
          return default;
        }
        return Core.GameState.Players[Type.Value].Vehicle;
      }
      set
      {
        if(HasState)
        {
          Core.GameState.Players[Type.Value].Vehicle = value;
        }
      }
    }
    #endregion

    /// <summary>
    /// The number of frames the player has spent totally out of the water
    /// for animation purposes.
    /// </summary>
    public int OutOfWaterFrames { get; set; }

    /// <summary>
    /// True when the type has a super state and the current State equals it.
    /// </summary>
    public virtual bool IsSuper => (Super != null) && (State == Super);

    public virtual double DefaultGrav => 1.0;

    public override bool WalkOffSideOfWorld => false;

    public bool IsOverworldClone { get; set; }

    #region Super Charge

    public SlopeInfo LastSlope { get; set; }

    #endregion

    public bool WasForceCrouched { get; set; }

    #region Butt Slide

    /// <summary>
    /// A butt slide needs the player on foot, free of every special action and not in a jump or
    /// shot.
    /// </summary>
    public virtual bool CanButtSlide => (VehicleType == VehicleType.None) && !WallSticking &&
                                        !WallSliding && !IsSuperCharge && !IsGrabbed &&
                                        !Dead && !Dying && !MeleeAttack.Active && !IsBootieSlam &&
                                        !IsFrozen && !Jumping && !Shooting;

    public bool ButtSliding { get; set; }
    #endregion

    /// <summary>
    /// The attatched entity's HasAdvancedShootAnim flag, always true for Player
    /// </summary>
    public override bool HasAdvancedShootAnim => true;

    #region Sprite procedure for revived player
    public string ReviveAnchor { get; set; }
    public int? ReviveY { get; set; }
    #endregion

    #region Overridden Properties
    public override bool IsEnemy => false;
    public virtual bool AdvanceSwimPhysics => false;
    public bool IsPlayer { get; set; }
    #endregion

    #region Overridden Properties

    /// <summary>
    /// Whether the player can break blocks.
    /// </summary>
    public virtual bool CanBreakBlocks => true;

    /// <summary>
    /// Only super while dashing on foot breaks blocks sideways; assignments are ignored.
    /// </summary>
    public override bool CanBreakBlocksHorizontally
    {
      get => IsSuper && IsSuperCharge && (VehicleType == VehicleType.None);
      protected set { }
    }

    public virtual bool ImmuneToLava => false;

    public bool ShowFlyPrompt { get; set; }
    #endregion

    #endregion
  }
}
