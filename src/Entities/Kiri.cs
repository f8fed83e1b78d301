/*
 * Implements the Kiri player character as a special-attack state machine layered on Player. The
 * Jump, Attack and Special handlers record input edges and press timestamps. ProcessAggregateInput
 * and ProcessStateUpdate feed these to the current KiriAttacks.KiriAttack. Whenever that attack
 * returns a new state, the field is swapped and the old state gets Exit before the new one gets
 * Enter. Update runs once per frame and drives the eight-way aiming arrow and time slow, keeps
 * attack particles following the player, animates the onigiri pickup, times stealth
 * invulnerability and ends slow fall. The class also owns a Foxling minion, which it spawns and
 * respawns, and cycles super-fox palettes in Animate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Franca;
using Franca.Easing;
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class Kiri : Player
    {
        public const double DefaultGravScalar = 1;
        public const string StealthPalette = "kiri-stealth";
        public const string RefreshFlagName = "KiriHasRefresh";
        /// <summary>
        /// Backing caches for the palette name lists; the static properties below fill each one on
        /// first use.
        /// </summary>
        static string[] _superFoxPalettes;
        static string[] _superFoxPalettesSlowUnmodified;
        static string[] _superFoxPalettesLF;
        static string[] _superFoxPalettesSlow;
        static string[] _superFoxPalettesSlowLF;

        /// <summary>
        /// Adds Kiri's own fields, found by reflection with the PubPrivInst flags, to the list
        /// before passing it up the base chain.
        /// </summary>
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Kiri).GetFields(PubPrivInst)));
        }

        /// <summary>
        /// Current attack state; the constructor sets it to attacks.None, and it changes only
        /// through the Exit-then-Enter swap.
        /// </summary>
        private KiriAttacks.KiriAttack specialState;
        /// <summary>
        /// Created on first AddAttackParticle; Update drops entries whose particle is dead or
        /// invalid.
        /// </summary>
        private List<TrackedParticle> attackParticles;
        /// <summary>
        /// Direction drawn by RenderUltArrow; ShowEightWayArrow overwrites it on every Update.
        /// </summary>
        private AggregateMovement eightWayArrow;
        private bool eightWayPrep;
        /// <summary>
        /// Last non-empty aim direction, kept through a short release until _eightWayTimeOut
        /// reaches EightWayGraceDuration.
        /// </summary>
        private AggregateMovement _eightWayInput;
        private TimeSpan _eightWayTimeOut;
        /// <summary>
        /// Set by SpawnMinion so the next Update skips the respawn check once.
        /// </summary>
        private bool wasMinionJustSpawned;
        private Foxling minion;
        /// <summary>
        /// Onigiri particle spawned on power-down; its alpha and start position drive the
        /// rise-hover-drop animation in Update.
        /// </summary>
        private ParticleRef onigiri;
        private double onigiriAlpha;
        private Vector2 onigiriInitialPos;
        /// <summary>
        /// Set by Crouch and cleared by NewFrame, so it lasts only while Crouch keeps setting it
        /// again after each clear.
        /// </summary>
        private bool stealthInvuln;
        private TimeSpan stealthInvulnTime;
        protected KiriAttacks attacks;
        /// <summary>
        /// 50 ms of grace before a released eight-way direction is forgotten.
        /// </summary>
        public readonly TimeSpan EightWayGraceDuration = TimeSpan.FromTicks(50 * TimeSpan.TicksPerMillisecond);
        private LFSR pitchLfsr;

        private static string[] superFoxPalettes { get { if (_superFoxPalettes == null) _superFoxPalettes = Palette.GetPaletteNamesStartingWith("superfox"); return _superFoxPalettes; } }
        private static string[] superFoxPalettesSlowUnmodified { get { if (_superFoxPalettesSlowUnmodified == null) _superFoxPalettesSlowUnmodified = Palette.GetPaletteNamesStartingWith("slowsuperfox"); return _superFoxPalettesSlowUnmodified; } }
        /// <summary>
        /// Reduced-flashing variant of the super-fox palettes, weakening palette index 2 by
        /// Core.ReducedFlashingStrength.
        /// </summary>
        private static string[] superFoxPalettesLF { get { return ColorProfile.GetLowFlashingPalettes(ref _superFoxPalettesLF, superFoxPalettes, AssetType.KiriFoxSprite, superPalFlashingIndices, Core.ReducedFlashingStrength); } }
        /// <summary>
        /// Slow-mode palettes always get index 2 toned down by 0.6, whatever the flashing setting
        /// is.
        /// </summary>
        private static string[] superFoxPalettesSlow { get { return ColorProfile.GetLowFlashingPalettes(ref _superFoxPalettesSlow, superFoxPalettesSlowUnmodified, AssetType.KiriFoxSprite, superPalFlashingIndices, 0.6); } }
        /// <summary>
        /// Built from the already toned-down slow list, so reduced flashing is applied on top of
        /// the 0.6 reduction.
        /// </summary>
        private static string[] superFoxPalettesSlowLF { get { return ColorProfile.GetLowFlashingPalettes(ref _superFoxPalettesSlowLF, superFoxPalettesSlow, AssetType.KiriFoxSprite, superPalFlashingIndices, Core.ReducedFlashingStrength); } }
        private static readonly int[] superPalFlashingIndices = { 2 };

        /// <summary>
        /// Turns the placement rectangle into a position and defers to the position constructor.
        /// </summary>
        public Kiri(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        {
        }

        /// <summary>
        /// The constructor order matters: the attack instance must exist before specialState is set
        /// to None. None is entered with itself as the previous state, so the first state gets a
        /// real Enter call. The press timestamps are then cleared so no stale press is read, and
        /// the animation event hook is subscribed.
        /// </summary>
        public Kiri(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.KiriSprite), data, pos)
        {
            Activated = true;
            CanBeLit = true;

            attacks = KiriAttacks.Instance;
            specialState = attacks.None;
            specialState.Enter(this, specialState);
            OneTwoStrikeAnim = 5;
            KiriAttacks.ClearInput(ref mainInputPressedTime);
            KiriAttacks.ClearInput(ref altInputPressedTime);
            KiriAttacks.ClearInput(ref specialInputPressedTime);
            KiriAttacks.ClearInput(ref upInputPressedTime);
            animState.OnAnimEvent += AnimState_OnAnimEvent;

            pitchLfsr = new LFSR(6, 1);
        }

        /// <summary>
        /// Maps named animation events to sounds or a giggle; names not listed here are ignored.
        /// </summary>
        void AnimState_OnAnimEvent(string name)
        {
            switch (name)
            {
                case "click":
                    Audio.PlaySound(AssetType.SfxClick, 2);
                    break;
                case "yawn":
                    Audio.PlaySound(AssetType.SfxYawn);
                    break;
                case "flourish":
                    Audio.PlaySound(AssetType.SfxThrow, 1, GetRandomPitch());
                    break;
                case "giggle":
                    Akko.Giggle();
                    break;
            }
        }

        /// <summary>
        /// On a cloud the minion is pinned half a tile to the left; Update clears the offset once
        /// the vehicle is no longer a cloud.
        /// </summary>
        public override void EnterVehicle(Entity ent)
        {
            base.EnterVehicle(ent);
            if (VehicleType == VehicleType.Cloud && minion != null)
                minion.SetFixedOffset(new Vector3(-0.5, 0, 0));
        }
        
        /// <summary>
        /// After the base stop, the attack is forced back to None so no special keeps running.
        /// </summary>
        public override void StopAllTheThings()
        {
            base.StopAllTheThings();
            ForceAttack(attacks.None);
        }

        /// <summary>
        /// Switches attacks from outside the input path. A null attack means the Basic attack of
        /// the current state's parent. When forced, the switch always happens, including
        /// re-entering the same state. When not forced, two basic attacks chain by simulating an
        /// alt-button press through Basic.Input. Any other request is ignored if it names the
        /// current state.
        /// </summary>
        public void ForceAttack(KiriAttacks.KiriAttack attack, bool forceIfAlreadyDoingAttack = true)
        {
            attack = attack ?? specialState.Parent.Basic;
            KiriAttacks.KiriAttack newSpecial;
            if (forceIfAlreadyDoingAttack)
                newSpecial = attack;
            else
            {
                if (specialState is KiriAttacks.BasicAttack && attack is KiriAttacks.BasicAttack)
                {
                    // The main and special timestamps passed to Input are a cleared local, so only
                    // the real altInputPressedTime can trigger a chained strike; a null result
                    // leaves the state unchanged.
                    var t = TimeSpan.Zero;
                    KiriAttacks.ClearInput(ref t);
                    var state = specialState.Parent.Basic.Input(this, AggregateMovement.None, InputType.None, InputType.Down, InputType.None, ref t, ref altInputPressedTime, ref t);
                    newSpecial = state as KiriAttacks.KiriAttack;

                }
                else
                {
                    if (specialState == attack)
                        newSpecial = null;
                    else
                        newSpecial = attack;
                }
            }
            if (newSpecial != null)
            {
                // The field is updated before Exit and Enter run, so both callbacks already see
                // the new state as current; Enter receives the old state.
                var oldState = specialState;
                specialState = newSpecial;
                oldState.Exit(this);
                specialState.Enter(this, oldState);
            }
        }

        public override void ExitVehicle(bool jump)
        {
            // Moves the last special press a minute into the past, so a press made inside the
            // vehicle does not count as recent once Kiri is out.
            specialInputPressedTime = -TimeSpan.FromSeconds(60);
            base.ExitVehicle(jump);
        }

        public override void SetDefaultCutsceneSprite()
        {
            base.SetDefaultCutsceneSprite();
            State = PlayerState.KiriDefault;
            SetSprite(Assets.Get<ISprite>(AssetType.KiriSprite));
        }

        public override void ChangeStateDefault(bool immediate)
        {
            ChangeState(PlayerState.KiriDefault, immediate);
        }

        public void AddAttackParticle(TrackedParticle particle)
        {
            if (attackParticles == null)
                attackParticles = new List<TrackedParticle>();
            attackParticles.Add(particle);
        }

        /// <summary>
        /// Super mode bypasses the attack state machine and keeps both hold timers at zero. The
        /// hold timer grows by real time while specialInput is Down or Up, and resets during an
        /// eight-way attack. When the base refuses input and no charge attack is running, the state
        /// machine is skipped. Charge attacks still reach Input even though CanTakeInput returns
        /// false for them.
        /// </summary>
        public override void ProcessAggregateInput()
        {
            if (IsSuper)
            {
                EightWayUpTime = TimeSpan.Zero;
                SpecialHeldTime = TimeSpan.Zero;
                return;
            }

            if (specialInput != InputType.None)
                SpecialHeldTime += Time.RealElapsed;
            if (IsEightWay)
                SpecialHeldTime = TimeSpan.Zero;

            if (!CanTakeInput() && !IsChargeAttack)
            {
                if (specialInput == InputType.None)
                {
                    SpecialHeldTime = TimeSpan.Zero;
                    EightWayUpTime = TimeSpan.Zero;
                }
                return;
            }
            // Input gets the timestamps by ref and may clear them to consume a press; a non-null
            // result is swapped in the same way as ForceAttack.
            var newAttack = specialState.Input(this, movement, mainInput, altInput, specialInput, ref mainInputPressedTime, ref altInputPressedTime, ref specialInputPressedTime) as KiriAttacks.KiriAttack;
            if (newAttack != null)
            {
                var oldState = specialState;
                specialState = newAttack;
                oldState.Exit(this);
                specialState.Enter(this, oldState);
            }
            // With no special input this frame, both hold timers restart from zero for the next
            // press.
            if (specialInput == InputType.None)
            {
                SpecialHeldTime = TimeSpan.Zero;
                EightWayUpTime = TimeSpan.Zero;
            }
        }

        public override bool OnCollideH(RectangleF rect, Direction blockDirection)
        {
            // Without an attack state, a horizontal collision is not handled here.
            if (specialState == null) return false;
            return specialState.OnCollideH(this, rect, blockDirection);
        }

        /// <summary>
        /// On the ground, a downward component is dropped: down-left becomes left and plain down
        /// becomes None. After an empty frame the timeout is checked before it grows. At 16 ms
        /// frames it reads 0, 16, 32 and 48 on the first four empty frames, so the last direction
        /// survives those. It is cleared on the fifth, when the check sees 64 ms.
        /// </summary>
        private void ShowEightWayArrow(AggregateMovement input)
        {
            if (OnGround && (input & AggregateMovement.Down) == AggregateMovement.Down)
            {
                if (InputDirectionExtensions.LeftRight(input))
                    input &= ~AggregateMovement.Down;
                else
                    input = AggregateMovement.None;
            }
            eightWayArrow = input;
            if (input == AggregateMovement.None)
            {
                if (_eightWayTimeOut >= EightWayGraceDuration)
                    _eightWayInput = AggregateMovement.None;
                _eightWayTimeOut += Time.RealElapsed;
            }
            else
            {
                _eightWayInput = input;
                _eightWayTimeOut = TimeSpan.Zero;
            }
        }

        public override void RenderSpecialUI(SpriteBatch batch, Vector2 pos)
        {
            base.RenderSpecialUI(batch, pos);
            RenderUltArrow(batch, pos, eightWayArrow);
        }

        #region Kiri special arrow
        /// <summary>
        /// Each of the eight directions picks a 16x16 cell in a horizontal strip of the arrow
        /// texture, at x = 16 * lookAt. Diagonals use 0.75 on each axis. The arrow sits above the
        /// sprite's centre, at half the sprite height in tiles, and is pushed out along the offset
        /// by SuperChargeSpeedScalar tiles. It is then shifted back by half the texture height so
        /// it is centred. Any other combination, including None, draws nothing.
        /// </summary>
        public void RenderUltArrow(SpriteBatch batch, Vector2 pos, AggregateMovement arrowMovement)
        {
            var arrow = Assets.Get<Texture>(AssetType.KiriArrows);
            if (arrow == null) return;
            int lookAt = -1;
            Vector2 arrowOffset = Vector2.Zero;
            switch (arrowMovement)
            {
                case AggregateMovement.Left: lookAt = 0; arrowOffset = new Vector2(-1, 0); break;
                case AggregateMovement.Right: lookAt = 1; arrowOffset = new Vector2(1, 0); break;
                case AggregateMovement.Up: lookAt = 2; arrowOffset = new Vector2(0, -1); break;
                case AggregateMovement.Down: lookAt = 3; arrowOffset = new Vector2(0, 1); break;
                case AggregateMovement.Left | AggregateMovement.Up:
                    lookAt = 4;
                    arrowOffset = new Vector2(-0.75, -0.75); break;
                case AggregateMovement.Right | AggregateMovement.Up:
                    lookAt = 5;
                    arrowOffset = new Vector2(0.75, -0.75); break;
                case AggregateMovement.Left | AggregateMovement.Down:
                    lookAt = 6;
                    arrowOffset = new Vector2(-0.75, 0.75); break;
                case AggregateMovement.Right | AggregateMovement.Down:
                    lookAt = 7;
                    arrowOffset = new Vector2(0.75, 0.75); break;
            }
            if (lookAt >= 0 && Sprite != null)
            {
                // Example: Right with scalar 1 places the arrow one TileSize right of the point
                // half the sprite's height above pos.
                var at = pos + new Vector2(0, Sprite.SizeY / -2.0 * Core.TileSize) + arrowOffset * SuperChargeSpeedScalar * Core.TileSize;
                at -= new Vector2(arrow.Height / 2, arrow.Height / 2);
                // Flooring snaps the draw position to whole pixels.
                batch.DrawSrc(arrow, new RectangleF(16 * lookAt, 0, 16, 16), at.Floor());
            }
        }
        #endregion

        public override void ProcessStateUpdate()
        {
            // Per-frame attack update in game time; it swaps states in the same order as the input
            // path.
            var t = specialState.Update(this, Time.GameElapsed) as KiriAttacks.KiriAttack;
            if (t != null)
            {
                var oldState = specialState;
                specialState = t;
                oldState.Exit(this);
                specialState.Enter(this, oldState);
            }
        }

        /// <summary>
        /// Every branch resets the palette to the default; states not listed fall back to the
        /// normal Kiri sprite.
        /// </summary>
        protected override void ChangeSprite(PlayerState state)
        {
            switch (state)
            {
                default:
                    Pal = Palette.DefaultPalette;
                    Sprite = Assets.Get<ISprite>(AssetType.KiriSprite);
                    break;
                case PlayerState.KiriStealth:
                    Pal = Palette.DefaultPalette;
                    Sprite = Assets.Get<ISprite>(AssetType.KiriStealthSprite);
                    break;
                case PlayerState.KiriScarf:
                    Pal = Palette.DefaultPalette;
                    Sprite = Assets.Get<ISprite>(AssetType.KiriScarfSprite);
                    break;
                case PlayerState.KiriSnorkel:
                    Pal = Palette.DefaultPalette;
                    Sprite = Assets.Get<ISprite>(AssetType.KiriSnorkelSprite);
                    break;
                case PlayerState.KiriSuperFox:
                    Pal = Palette.DefaultPalette;
                    Sprite = Assets.Get<ISprite>(AssetType.KiriFoxSprite);
                    break;
            }
        }

        protected override bool CanTakeInput()
        {
            // Charge attacks lock out normal input; ProcessAggregateInput and Special make their
            // own exceptions for this.
            if (IsChargeAttack)
                return false;
            return base.CanTakeInput();
        }

        public override void Special(bool held)
        {
            // The timestamp is taken only when held is false, the same call that sets specialInput
            // to Up.
            if (!held)
                specialInputPressedTime = Time.Real;
            // A charge attack, or super mode while super-charging, forces the input through both
            // the CanTakeInput gate and the vehicle's special.
            bool force = IsChargeAttack || IsSuper && IsSuperCharge;
            if (!CanTakeInput() && !force) return;
            if (!force && VehicleSpecial(held))
                return;
            specialInput = held ? InputType.Down : InputType.Up;
            if (IsSuper)
                SuperCharge(held);
        }

        public override Entity Attack(bool held)
        {
            // Only records the alt input for the state machine; this override never returns an
            // entity.
            if (!held)
                altInputPressedTime = Time.Real;
            if (!CanTakeInput()) return null;
            altInput = held ? InputType.Down : InputType.Up;
            return null;
        }

        public override void Jump(bool held, JumpStyle style = JumpStyle.Default)
        {
            if (!held)
                mainInputPressedTime = Time.Real;
            // Whether the base jump runs depends on the current attack. The main input is recorded
            // separately whenever input is allowed, even if the jump was blocked.
            if (specialState == null || specialState.CanJump(this))
                base.Jump(held, style);
            if (!CanTakeInput()) return;
            mainInput = held ? InputType.Down : InputType.Up;
        }

        public void StartGetaStomp()
        {
            // The spin jump style also ends slow fall in Update and in GetJumpFrame.
            JumpStyle = JumpStyle.Spin;
        }

        public void StopGetaStomp()
        {
            JumpStyle = JumpStyle.Default;
        }

        public override void DamageTarget(Entity entity, DamageType type)
        {
            base.DamageTarget(entity, type);
            // The attack state is told about each hit after the base damage logic has run.
            specialState.OnDamageEntity(this, entity, type);
        }

        public override void Die(bool fade)
        {
            // Order: base death first, then revive handling, then attack particles are killed so
            // none outlive the player.
            base.Die(fade);
            TryRevive();
            RemoveAttackParticles();
        }

        protected virtual void TryRevive()
        {
            // Outside arcade revive, the player drops straight back to the default state; with
            // arcade revive, only the vehicle is removed.
            if (Core.GameState.ActiveState.SecondChance != SecondChanceType.ArcadeRevive)
            {
                ChangeState(PlayerState.KiriDefault, true);
                State = PlayerState.KiriDefault;
            }
            else
            {
                if (Vehicle != null)
                    ExitAndDespawnVehicle();
            }
        }
        
        /// <summary>
        /// Only marks particles dead; the list entries are removed by the pruning loop in Update.
        /// </summary>
        protected virtual void RemoveAttackParticles()
        {
            if (attackParticles != null)
            {
                for (int i = attackParticles.Count - 1; i >= 0; i--)
                {
                    var particleInst = attackParticles[i];
                    var particle = particleInst.Particle.Value;
                    if (particle != null && !particle.Dead && particle != Particle.InvalidRef)
                        particle.Dead = true;
                }
            }
        }

        public override void Revive(SecondChanceType secondChance)
        {
            base.Revive(secondChance);
            // Brings back the minion's normal sprite, which Update swaps out while Kiri is dead
            // and the minion is off screen.
            if (minion != null) minion.UseDefaultSprite = false;
        }

        public override void ReviveInvuln(SecondChanceType secondChance)
        {
            base.ReviveInvuln(secondChance);
            // While invulnerable after a revive, a cloud vehicle is shown with the divine-cloud
            // palette.
            if (Vehicle is Cloud cloud)
                cloud.Pal = Palette.GetPalette("divine-cloud");
        }

        protected override bool IsImmune(IDamageSource source)
        {
            // Only entity sources are blocked, and only during stealth invulnerability; every
            // other case returns false.
            var ent = source as Entity;
            if (stealthInvuln && ent != null) return true;
            return false;
        }

        protected override bool GetEmoteTex(out ISpriteFrame tex)
        {
            // Emote 17 during the post-eight-way attack is advanced with the real-time overload.
            if (specialState is KiriAttacks.PostEightWayAttack && IsEmoting && EmoteIndex == 17)
                return GetEmoteTex(out tex, Time.RealElapsed);
            return base.GetEmoteTex(out tex);
        }

        //Slow fall
        bool stillSlowFalling;
        /// <summary>
        /// GetTex clears stillSlowFalling first, and only this method sets it again. If
        /// GetJumpFrame is not reached during a GetTex call, or the jump style is not Default,
        /// GetTex ends slow fall.
        /// </summary>
        protected override ISpriteFrame GetJumpFrame()
        {
            stillSlowFalling = JumpStyle == JumpStyle.Default;
            if (stillSlowFalling && SlowFall)
                return Sprite.GetEmote(animState, Carrying, 18);
            return base.GetJumpFrame();
        }

        protected override ISpriteFrame GetTex()
        {
            stillSlowFalling = false;
            if (MeleeAttack.Active || (Vehicle != null && Vehicle.RenderPlayerStationary))
                return base.GetTex();
            // While aiming an eight-way attack, emote frame 11 replaces the normal pose.
            if (eightWayPrep)
                return Sprite.GetEmote(animState, Carrying, 11);
            ISpriteFrame tex;
            if (GetTexSpecial(out tex)) return tex;
            var frame = base.GetTex();
            // Slow fall ends as soon as a frame is drawn without the slow-fall jump frame being
            // chosen.
            if (SlowFall && !stillSlowFalling)
                SlowFall = false;
            return frame;
        }

        /// <summary>
        /// While super, the state cached before the transformation is compared instead. The result
        /// is true only when moving from a powered-up state to default or lower, which relies on
        /// the enum order.
        /// </summary>
        public override bool IsWorseState(PlayerState state)
        {
            PlayerState curState = State;
            if (IsSuper)
                curState = Core.GameState.Super.CachedState;
            return curState > PlayerState.KiriDefault && state <= PlayerState.KiriDefault;
        }

        public override bool IsIncompatibleState(PlayerState state)
        {
            // Kiri accepts only the enum range from KiriDefault to KiriSnorkel, both ends
            // included.
            return state < PlayerState.KiriDefault || state > PlayerState.KiriSnorkel;
        }

        /// <summary>
        /// A powered-up state drops to default. At default, an unused default second chance is
        /// consumed instead of dying. The minion throws its item, and an onigiri particle appears
        /// at the minion and is animated by Update. Otherwise Kiri dies.
        /// </summary>
        protected override void ApplyPowerDownEffects(PlayerState state)
        {
            if (state > PlayerState.KiriDefault)
                ChangeState(PlayerState.KiriDefault, false);
            else
            {
                if (Core.GameState.ActiveState.SecondChance == SecondChanceType.Default)
                {
                    Core.GameState.ActiveState.SecondChance = SecondChanceType.None;
                    if (minion != null)
                    {
                        minion.ThrowItem();
                        // Any earlier onigiri still alive is killed before the new one replaces
                        // the reference.
                        if (onigiri.Value != null && onigiri.Value != Particle.InvalidRef)
                            onigiri.Value.Dead = true;
                        onigiri = Core.SpawnParticle(AssetType.OnigiriPowerUpSprite, minion.Position, false, true, 30, false, false);
                        onigiriInitialPos = onigiri.Value.Position;
                        onigiriAlpha = 0;
                    }
                }
                else
                {
                    Die();
                }
            }
        }

        /// <summary>
        /// With no map, no parent or a parent that forbids minions, nothing spawns unless force is
        /// set. An existing minion is returned unchanged. With trySeparate, the new minion steps up
        /// to 8 times by 0.25 tiles, up to 2 tiles, in the direction chosen by Mirror. Each blocked
        /// step is undone and the loop stops: within 0.5 of a map edge, a physics pushback, or no
        /// floor ahead.
        /// </summary>
        public Foxling SpawnMinion(bool trySeparate, bool force = false, bool callCoreSpawnEntity = true)
        {
            if (Map == null || Map.Parent == null || Map.Parent.NoPlayerMinion)
                if (!force)
                    return null;
            if (minion == null)
            {
                minion = new Foxling(Map.MakeEntID(), JVal.Null, Position);
                minion.Pos3D = Pos3D;
                minion.ImitationTarget = this;
                minion.Map = Map;
                wasMinionJustSpawned = true;
                if (callCoreSpawnEntity)
                    Core.SpawnEntity(minion);
                if (trySeparate && Map != null)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        var oldX = minion.X;
                        minion.X += Mirror ? 0.25 : -0.25;
                        //reverse and stop when exiting map bounds or when hitting ground
                        if (minion.X < 0.5 || minion.X > Map.Width - 0.5)
                        {
                            minion.X = oldX;
                            break;
                        }
                        var x = minion.X;
                        BonkSound bonkSound = BonkSound.None;
                        Physics.Resolve(minion, Map, ref bonkSound);
                        // Resolve moving the minion means it hit a wall, so the step is reverted.
                        if (minion.X != x)
                        {
                            minion.X = oldX;
                            break;
                        }
                        if (!AIMeander.HasFloor(minion, Mirror))
                        {
                            minion.X = oldX;
                            break;
                        }

                    }
                }
            }
            return minion;
        }

        /// <summary>
        /// Order matters here. The minion's offset and sprite are fixed up before base.Update runs.
        /// Afterwards, wall-sliding cancels a basic melee swing. A minion missing from the map is
        /// reset to Kiri's position and spawned again. The check is skipped only on the Update
        /// right after SpawnMinion.
        /// </summary>
        public override void Update()
        {
            if (Dead || Dying)
            {
                if (minion != null && !Entity.IsOnScreen(minion, 0, 0))
                    minion.UseDefaultSprite = true;
            }
            if (VehicleType != VehicleType.Cloud && minion != null)
                minion.ClearFixedOffset();
            base.Update();
            if (WallSliding && MeleeAttack.Active && specialState is KiriAttacks.BasicAttack)
                CancelMeleeAttack();
            if (minion != null && Map != null)
            {
                if (wasMinionJustSpawned)
                    wasMinionJustSpawned = false;
                else if (!Map.Entities.Contains(minion))
                {
                    minion.Reset(Pos3D);
                    Core.SpawnEntity(minion);
                }
            }
            // While the eight-way arrow is allowed, time slow rises at 3 per real second up to
            // 0.75, so it reaches the cap in 0.25 s. It rises only while no attack is active;
            // otherwise it decays at the same rate.
            if (specialState.Parent.EightWay.ShowArrow(this, movement, specialInput))
            {
                ShowEightWayArrow(movement);
                if (specialState is KiriAttacks.NoneAttack)
                {
                    TimeSlow = Math.Min(TimeSlow + Time.RealElapsed.TotalSeconds * 3, 0.75);
                    EightWayUpTime += Time.RealElapsed;
                }
                else
                    TimeSlow = Math.Max(TimeSlow - Time.RealElapsed.TotalSeconds * 3, 0);
                // Prep is shown only when no attack is active and the hold-up timer has started.
                eightWayPrep = specialState is KiriAttacks.NoneAttack && EightWayUpTime > TimeSpan.Zero;
            }
            else
            {
                // Outside aiming, time slow decays at 3 per second, taking 0.25 s to fall from
                // 0.75. During slow fall the rate is 0.5, so the same fall takes 1.5 s.
                double speed = SlowFall ? 0.5 : 3;
                ShowEightWayArrow(AggregateMovement.None);
                TimeSlow = Math.Max(TimeSlow - Time.RealElapsed.TotalSeconds * speed, 0);
                eightWayPrep = false;
            }
            if (attackParticles != null)
            {
                // Walking backwards lets RemoveAt run without skipping entries; live particles
                // flagged TrackParent are moved to Kiri's position.
                for (int i = attackParticles.Count - 1; i >= 0; i--)
                {
                    var particleInst = attackParticles[i];
                    var particle = particleInst.Particle.Value;
                    if (particle != null && !particle.Dead && particle != Particle.InvalidRef)
                    {
                        if (attackParticles[i].TrackParent)
                            particle.Position = Position;
                        continue;
                    }
                    attackParticles.RemoveAt(i);
                }
            }

            if (onigiri.Value != null && onigiri.Value != Particle.InvalidRef && !onigiri.Value.Dead)
            {
                var onigiriParticle = onigiri.Value;
                // Alpha advances by real seconds scaled by SuperChargeSpeedScalar. The particle
                // rises with a sine ease-out until alpha is 0.5 and hovers until 0.75. It then
                // drops linearly to 0.5 tiles above Kiri until alpha reaches 1, when it dies. At
                // scalar 1 that is 0.5 s of rise, 0.25 s of hover and 0.25 s of drop.
                onigiriAlpha += Time.RealElapsed.TotalSeconds * SuperChargeSpeedScalar;
                // Both targets are measured from Kiri's current position, so the onigiri follows a
                // moving player.
                var hoverPos = Position - new Vector2(0, SpeedDecayScalar);
                var endPos = Position - new Vector2(0, 0.5);
                if (onigiriAlpha < 0.75)
                {
                    double riseAlpha = Calc.Clamp(onigiriAlpha / 0.5, 0, 1);
                    onigiriParticle.Position = Vector2.Lerp(onigiriInitialPos, hoverPos, SineEase.Out.Ease(riseAlpha));
                }
                else if (onigiriAlpha < 1)
                {
                    double dropAlpha = (onigiriAlpha - 0.75) / 0.25;
                    onigiriParticle.Position = Vector2.Lerp(hoverPos, endPos, dropAlpha);
                }
                else
                    onigiriParticle.Dead = true;
            }
            else if (onigiri.Value != Particle.InvalidRef)
            {
                // Once the particle is finished, it is marked dead and the reference is reset so
                // this branch does not run again.
                onigiri.Value.Dead = true;
                onigiri = default(ParticleRef);
            }

            // Counts game time for as long as full stealth lasts and restarts from zero once it
            // ends.
            if (stealthInvuln)
                stealthInvulnTime += Time.GameElapsed;
            else
                stealthInvulnTime = TimeSpan.Zero;

            if (SlowFall)
            {
                // Slow fall ends on any surface, in liquid, while flying, in super or emote mode,
                // or in a vehicle. It also ends during any attack other than None or PostEightWay,
                // a melee swing or a spin jump.
                if (OnGround || WallSliding || InLiquid || Flying || IsSuper || IsEmoting || VehicleType != VehicleType.None)
                    SlowFall = false;
                if (!(SpecialState is KiriAttacks.NoneAttack) && !(SpecialState is KiriAttacks.PostEightWayAttack))
                    SlowFall = false;
                if (MeleeAttack.Active || JumpStyle == JumpStyle.Spin)
                    SlowFall = false;
            }

        }

        public override void MeleeAttackEnded(MeleeAttackInst attack)
        {
            base.MeleeAttackEnded(attack);
            if (specialState != null)
                specialState.OnMeleeAttackEnded(this, attack);
        }

        public override void Animate()
        {
            if (IsDefaultAnim())
            {
                base.Animate();
                return;
            }
            // Super-fox palettes cycle at 12 per game second, or 9 in slow mode, from a shared
            // counter. Example: with 5 palettes and the counter at 13.4, the index is floor(13.4)
            // % 5 = 3.
            if (!PoweringUpDown && IsSuper)
            {
                string[] _superFoxPals;
                if (Core.GameState.Super.SuperFoxSlow)
                    _superFoxPals = (Core.ReduceFlashing ? superFoxPalettesSlowLF : superFoxPalettesSlow);
                else
                    _superFoxPals = (Core.ReduceFlashing ? superFoxPalettesLF : superFoxPalettes);
                if (_superFoxPals != null && _superFoxPals.Length > 0)
                {
                    Core.GameState.Super.SuperFoxPal += Time.GameElapsed.TotalSeconds * (Core.GameState.Super.SuperFoxSlow ? 9 : 12);
                    Pal = Palette.GetPalette(_superFoxPals[Calc.Floor(Core.GameState.Super.SuperFoxPal) % _superFoxPals.Length]);
                }
            }
            if (AnimateBootie())
                return;
            // Super charge advances 6 frames per second times the speed scalar. Running advances
            // speed * 300 frames per second and runs backwards while the last move direction's
            // sign disagrees with SpeedX. Standing still advances 12 frames per second.
            if (IsSuperCharge)
                frame += Time.GameElapsed.TotalSeconds * 6 * SuperChargeSpeedScalar;
            else if (Kicking)
                base.Animate();
            else if (InLiquid && !OnGround)
                base.Animate();
            else if (Moving)
            {
                int sign;
                if (lastMoveDir != 0 && Math.Sign(lastMoveDir) != Math.Sign(SpeedX))
                    sign = -1;
                else
                    sign = 1;
                frame += sign * GetSpeed() * 5 * Time.GameElapsed.TotalSeconds * 60;
            }
            else
                frame += 0.2 * Time.GameElapsed.TotalSeconds * 60;
        }

        public override void ResetAnimation()
        {
            // A special animation keeps its frame instead of being reset.
            if (specialAnim == SpecialAnim.None)
                base.ResetAnimation();
        }

        /// <summary>
        /// Kiri has a single jump; ResetJumpCounter sets timesJumped to -1 when the refresh flag is
        /// set.
        /// </summary>
        public override int JumpCount { get { return 1; } }

        public bool IsFollowUpCharge { get { return specialState is KiriAttacks.FollowUpAttack; } }

        public bool IsShoryukenAttack { get { return specialState is KiriAttacks.ShoryukenAttack; } }

        public bool IsDiveKick { get { return specialState is KiriAttacks.DiveKickAttack; } }

        public bool IsEightWay { get { return specialState is KiriAttacks.EightWayAttack; } }

        public bool IsGroundSlide { get { return specialState is KiriAttacks.GroundSlideMove; } }

        /// <summary>
        /// The charge attacks are follow-up, shoryuken, dive kick and eight-way; the ground slide
        /// is not one of them.
        /// </summary>
        public bool IsChargeAttack { get { return IsFollowUpCharge || IsShoryukenAttack || IsDiveKick || IsEightWay; } }

        public int OneTwoStrikeAnim { get; set; }

        public TimeSpan SlideTime { get; set; }

        public bool SlideMirrored { get; set; }

        public TimeSpan DiveKickTime { get; set; }

        /// <summary>
        /// Specials are bit flags OR-ed in and cleared together on landing, bouncing or a refresh.
        /// </summary>
        public void ConsumeSpecial(KiriSpecialType type)
        {
            SpecialsUsed |= type;
        }

        public void ResetSpecials()
        {
            SpecialsUsed = KiriSpecialType.None;
        }

        public void ResetJumpCounter()
        {
            // Only works once the game state has the refresh flag.
            if (!CanRefresh) return;
            timesJumped = -1;
            ResetSpecials();
        }

        public override void Land()
        {
            base.Land();
            ResetSpecials();
            SlowFall = false;
        }

        public override void Bounce(double scalar = BounceJumpHeightScalar)
        {
            base.Bounce(scalar);
            ResetSpecials();
        }

        public override bool CanWallSlide
        {
            get
            {
                // Wall sliding needs no vehicle, no attack or only a basic one, no crouch and no
                // super mode.
                return VehicleType == VehicleType.None
                    && (specialState is KiriAttacks.NoneAttack || specialState is KiriAttacks.BasicAttack)
                    && !IsCrouched
                    && !IsSuper;
            }
        }

        public override bool Crouch(bool held)
        {
            // Stealth invulnerability starts only while crouching idle on the ground in the
            // stealth form, with no vehicle and no butt slide.
            if (State == PlayerState.KiriStealth && OnGround && Vehicle == null && specialState is KiriAttacks.NoneAttack && !ButtSliding)
                stealthInvuln = true;
            return base.Crouch(held);
        }

        protected override bool ShouldMakeDust()
        {
            return base.ShouldMakeDust() || IsGroundSlide;
        }

        public override void NewFrame()
        {
            base.NewFrame();
            stealthInvuln = false;
        }

        public TimeSpan SpecialHeldTime { get; set; }

        public AggregateMovement EightWayInput { get { return _eightWayInput; } }

        public AggregateMovement EightWayMovement { get; set; }

        public TimeSpan EightWayTime { get; set; }

        public TimeSpan EightWayUpTime { get; set; }

        public KiriSpecialType SpecialsUsed { get; protected set; }

        /// <summary>
        /// The eight-way attack adds horizontal block breaking; the setter writes only the base
        /// value.
        /// </summary>
        public override bool CanBreakBlocksHorizontally { get { return base.CanBreakBlocksHorizontally || IsEightWay; } protected set { base.CanBreakBlocksHorizontally = value; } }

        protected override BaseAI CreateAI() { return null; }

        protected override Entity _Clone()
        {
            // Clones keep the ID, data, position and player flag; the attack state and minion
            // start fresh in the new instance.
            return new Kiri(ID, data, new Vector2(X, Y)) { IsPlayer = IsPlayer };
        }

        protected override AssetType OverworldSpriteAsset { get { return AssetType.KiriOverworldSprite; } }

        protected override AssetType? DanceSpriteAsset { get { return AssetType.KiriDanceSprite; } }

        public Foxling Minion { get { return minion; } }

        public override int VictoryEmote { get { return 2; } }

        public override double VictoryAnimSpeed { get { return 1.67; } }

        public override bool CancelMeleeWhenChangingSprite(PlayerState fromState, PlayerState toState)
        {
            // Melee is cancelled exactly when changing into or out of the super-fox state.
            if (fromState == PlayerState.KiriSuperFox && toState != PlayerState.KiriSuperFox) return true;
            if (fromState != PlayerState.KiriSuperFox && toState == PlayerState.KiriSuperFox) return true;
            return false;
        }

        public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
        {
            // The stealth palette is applied only for this render and the previous palette is
            // restored afterwards.
            var oldPal = Pal;
            if (State == PlayerState.KiriStealth && stealthInvuln && Vehicle == null)
                Pal = Palette.GetPalette(StealthPalette);
            base.Render(batch, pos, order);
            Pal = oldPal;
        }

        public override bool CancelMeleeWhenPoweringUp { get { return false; } }

        public override bool CancelMeleeWhenPoweringDown { get { return false; } }

        public override bool Stealthed { get { return State == PlayerState.KiriStealth && Vehicle == null; } }

        public override bool FullStealth { get { return Stealthed && stealthInvuln; } }

        public override TimeSpan FullStealthTime { get { return stealthInvulnTime; } }

        public KiriAttacks.KiriAttack SpecialState { get { return specialState; } }

        public override bool AdvanceSwimPhysics
        {
            get
            {
                // Swim physics run only in the snorkel form, with no active attack and no vehicle.
                return State == PlayerState.KiriSnorkel && (SpecialState == null || SpecialState is KiriAttacks.NoneAttack) && Vehicle == null;
            }
        }

        public bool CanRefresh { get { return (Core.GameState != null && Core.GameState.HasFlag(RefreshFlagName)); } }

        public override bool Flying { get { return base.Flying || IsEightWay; } }

        /// <summary>
        /// During a charge attack, reduced jump gravity is turned off while SpeedY is below zero.
        /// </summary>
        public override bool ReducedJumpGravity { get { return (!IsChargeAttack || SpeedY >= 0) && base.ReducedJumpGravity; } }

        public override PlayerType? Type
        {
            get
            {
                return PlayerType.Kiri;
            }
        }

        public override PlayerState? Super
        {
            get
            {
                return PlayerState.KiriSuperFox;
            }
        }

        public bool SlowFall { get; set; }

        public virtual bool HasSlowFallAnim { get { return true; } }

        /// <summary>
        /// Butt sliding also needs no active attack.
        /// </summary>
        public override bool CanButtSlide { get { return base.CanButtSlide && (SpecialState == null || SpecialState is KiriAttacks.NoneAttack); } }

    }
}
