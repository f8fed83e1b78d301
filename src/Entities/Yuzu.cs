/*
 * Player character with several forms picked by State; each form maps to a sprite in ChangeSprite
 * and an ability in Special: a spin jump for Earth, gliding for Bird, projectiles or melee for
 * Snow, Dragon and Armor, and a charge for the super fox. Gliding uses a one-frame flag: Special
 * sets glidingInput, and the next Update turns it into gliding, eases gravity toward 0.25 and
 * clears the flag, so gliding lasts only while Special keeps being called. Bird has two jumps,
 * refilled by bounces and by water. Damage steps from any form down to default, then to fox, then
 * death.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;
using System;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public class Yuzu : Player
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            // Adds this class's public and private instance fields before the base adds its own;
            // Add creates the list when it is null.
            return base.GatherFields(fields.Add(typeof(Yuzu).GetFields(PubPrivInst)));
        }

        public const bool ShowUpwardGlide = false;

        public const int GlideStartMs = 100;
        public const int GlideStopMs = 300;
        public const double DefaultGravScalar = 1;
        public const double GlidingGravScalar = 0.25;
        public const double MinWaterWalkKiSpeed = 0.78;

        static string[] _superFoxPalettes;

        /// <summary>
        /// Looked up on first access; a null result is not stored, so the lookup runs again next
        /// time.
        /// </summary>
        static string[] superFoxPalettes
        {
            get
            {
                if (_superFoxPalettes == null)
                {
                    _superFoxPalettes = Palette.GetPaletteNamesStartingWith("superfox");
                }
                return _superFoxPalettes;
            }
        }

        static string[] _superFoxPalettesSlowUnmodified;

        static string[] superFoxPalettesSlowUnmodified
        {
            get
            {
                if (_superFoxPalettesSlowUnmodified == null)
                {
                    _superFoxPalettesSlowUnmodified = Palette.GetPaletteNamesStartingWith("slowsuperfox");
                }
                return _superFoxPalettesSlowUnmodified;
            }
        }

        static string[] _superFoxPalettesLF;

        static string[] superFoxPalettesLF
        {
            get
            {
                // Low-flashing variant built by ColorProfile from the normal palettes, with the
                // user's strength; the backing field goes by ref so the helper can store its
                // result there.
                return ColorProfile.GetLowFlashingPalettes(ref _superFoxPalettesLF, superFoxPalettes, AssetType.YuzuFoxSprite, superPalFlashingIndices, Core.ReducedFlashingStrength);
            }
        }

        /// <summary>
        /// The single palette index passed to ColorProfile as flashing.
        /// </summary>
        static readonly int[] superPalFlashingIndices = new int[] { 2 };

        static string[] _superFoxPalettesSlow;

        static string[] superFoxPalettesSlow
        {
            get
            {
                // The slow set is already a reduced-flashing pass over the slowsuperfox palettes
                // at a fixed strength of 0.6; the slow low-flashing set applies the user's
                // strength on top of it.
                return ColorProfile.GetLowFlashingPalettes(ref _superFoxPalettesSlow, superFoxPalettesSlowUnmodified, AssetType.YuzuFoxSprite, superPalFlashingIndices, 0.6);
            }
        }

        static string[] _superFoxPalettesSlowLF;

        static string[] superFoxPalettesSlowLF
        {
            get
            {
                return ColorProfile.GetLowFlashingPalettes(ref _superFoxPalettesSlowLF, superFoxPalettesSlow, AssetType.YuzuFoxSprite, superPalFlashingIndices, Core.ReducedFlashingStrength);
            }
        }

        public Yuzu(int id, JVal data, RectangleF area)
            : this(id, data, Entity.PositionFromArea(area))
        {
        }

        /// <summary>
        /// Starts active and lightable, loads the shark water-walk sprite that GetSprinting uses,
        /// and subscribes to animation events for sound.
        /// </summary>
        public Yuzu(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.YuzuDefaultSprite), data, pos)
        {
            this.Activated = true;
            this.CanBeLit = true;

            sharkWaterWalkSprite = Assets.Get<ISprite>(AssetType.YuzuSharkWaterWalkSprite);

            animState.OnAnimEvent += AnimState_OnAnimEvent;
        }

        /// <summary>
        /// Animation event names map to sounds with a pitch varied around 1 by 0.1; other names are
        /// ignored.
        /// </summary>
        private void AnimState_OnAnimEvent(string name)
        {
            switch (name)
            {
                case "sneeze":
                    Audio.PlaySound(AssetType.SfxSneeze, 1, GetRandomPitch(1, 0.1));
                    break;
                case "fistpump":
                    Audio.PlaySound(AssetType.SfxCloth, 0.9, GetRandomPitch(1, 0.1));
                    break;
                case "fistpump-armor":
                    Audio.PlaySound(AssetType.SfxClothAndArmor, 0.9, GetRandomPitch(1, 0.1));
                    break;
            }
        }

        /// <summary>
        /// A fox form is switched to default before the base call, and afterwards state and sprite
        /// are forced to default whatever the base did.
        /// </summary>
        public override void SetDefaultCutsceneSprite()
        {
            if (State == PlayerState.YuzuFox)
                State = PlayerState.YuzuDefault;

            base.SetDefaultCutsceneSprite();
            State = PlayerState.YuzuDefault;
            SetSprite(Assets.Get<ISprite>(AssetType.YuzuDefaultSprite));
        }

        public override void ExitVehicle(bool jump)
        {
            // If leaving the vehicle raises JumpCount (Bird gets 2 once Vehicle is null),
            // timesJumped is lowered by the rise, but not below -1: with JumpCount going from 1 to
            // 2 and timesJumped 1, it becomes 0.
            var prevValue = this.JumpCount;
            base.ExitVehicle(jump);
            var curValue = this.JumpCount;

            if (curValue > prevValue)
            {
                var addedValue = curValue - prevValue;
                timesJumped = Math.Max(-1, timesJumped - addedValue);
            }
        }

        public void ResetDoubleJump()
        {
            timesJumped = 0;
        }

        /// <summary>
        /// Recomputed at the top of each Update from glidingInput.
        /// </summary>
        bool gliding;
        /// <summary>
        /// Set by Special for one frame only; Update consumes and clears it.
        /// </summary>
        bool glidingInput;
        /// <summary>
        /// Set by any successful TryJump; cleared by Land, or by GetTex once SpeedY is no longer
        /// below 0.
        /// </summary>
        bool doubleJumping;

        public override void Update()
        {
            if (Dead)
                return;

            gliding = false;
            // A glide needs the input plus being airborne, out of liquid and not crouched or
            // force-crouched.
            if (glidingInput && !InLiquid && !OnGround && !IsCrouched && !WasForceCrouched)
                gliding = true;
            glidingInput = false;

            double scalar = 3.0 / 4.0;

            if (gliding)
            {
                // While gliding with SpeedY at or above 0, gravity drops by elapsed ms / 100 *
                // 0.75 per frame down to 0.25: at 60 fps (about 16.7 ms) that is 0.125 a frame, so
                // it goes from 1 to 0.25 in six frames.
                if (SpeedY >= 0)
                    GravityScalar = Math.Max(GlidingGravScalar, GravityScalar - Time.GameElapsed.TotalMilliseconds / GlideStartMs * scalar);
                else if (SpeedY < 0)
                    GravityScalar = DefaultGravScalar;
            }
            else if (SpeedY < 0)
            {
                GravityScalar = DefaultGravScalar;
            }
            else
            {
                // Without a glide it climbs back by ms / 300 * 0.75, about 0.042 a frame at 60
                // fps, reaching 1 after some 18 frames; with SpeedY below 0 it snaps to 1 in both
                // cases.
                GravityScalar = Math.Min(DefaultGravScalar, GravityScalar + Time.GameElapsed.TotalMilliseconds / GlideStopMs * scalar);
            }

            base.Update();

            // Bird in water with no vehicle gets its double jump back every frame, after the base
            // update.
            if (InLiquid && this.LiquidEnvironment == LiquidType.Water && this.State == PlayerState.YuzuBird && this.VehicleType == VehicleType.None)
                ResetDoubleJump();
        }

        public override void Bounce(double scalar = BounceJumpHeightScalar)
        {
            if (this.State == PlayerState.YuzuBird && this.VehicleType == VehicleType.None)
                ResetDoubleJump();

            base.Bounce(scalar);
        }

        /// <summary>
        /// States not listed leave Sprite unchanged; the super fox shares the fox sprite and
        /// differs only by the palettes that Animate cycles.
        /// </summary>
        protected override void ChangeSprite(PlayerState state)
        {
            switch (state)
            {
                case PlayerState.YuzuDefault: Sprite = Assets.Get<ISprite>(AssetType.YuzuDefaultSprite); break;
                case PlayerState.YuzuArmor: Sprite = Assets.Get<ISprite>(AssetType.YuzuArmorSprite); break;
                case PlayerState.YuzuDragon: Sprite = Assets.Get<ISprite>(AssetType.YuzuDragonSprite); break;
                case PlayerState.YuzuBird: Sprite = Assets.Get<ISprite>(AssetType.YuzuBirdSprite); break;
                case PlayerState.YuzuEarth: Sprite = Assets.Get<ISprite>(AssetType.YuzuEarthSprite); break;
                case PlayerState.YuzuShark: Sprite = Assets.Get<ISprite>(AssetType.YuzuSharkSprite); break;
                case PlayerState.YuzuFox: Sprite = Assets.Get<ISprite>(AssetType.YuzuFoxSprite); break;
                case PlayerState.YuzuSnow: Sprite = Assets.Get<ISprite>(AssetType.YuzuSnowSprite); break;
                case PlayerState.YuzuSuperFox: Sprite = Assets.Get<ISprite>(AssetType.YuzuFoxSprite); break;
            }
        }

        public override void ChangeStateDefault(bool immediate)
        {
            ChangeState(PlayerState.YuzuDefault, immediate);
        }

        public override void Special(bool held)
        {
            // Input is refused when CanTakeInput fails, unless the player is both super and
            // super-charging.
            if (!CanTakeInput() && (!IsSuper || !IsSuperCharge))
                return;

            // While crouched only Earth may act, with its spin jump, which also uncrouches.
            if (IsCrouched || WasForceCrouched)
            {
                if (State != PlayerState.YuzuEarth)
                    return;
            }

            // A vehicle's special gets the first chance, except during a super charge.
            if (!IsSuperCharge && VehicleSpecial(held))
                return;

            switch (this.State)
            {
                case PlayerState.YuzuEarth:
                    Jump(held, JumpStyle.Spin);
                    IsCrouched = false;
                    break;

                case PlayerState.YuzuBird:
                    glidingInput = true;
                    break;

                case PlayerState.YuzuSnow:
                case PlayerState.YuzuDragon:
                case PlayerState.YuzuArmor:
                    // Fires only on a press, not while held.
                    if (!held)
                        Attack(held);
                    break;

                case PlayerState.YuzuSuperFox:
                    SuperCharge(held);
                    break;
            }
        }

        protected override void OnJump(double soundPitch)
        {
            // Sprites one unit tall or less jump with pitch 1.1 and larger ones with 0.9, in place
            // of the pitch passed in.
            bool littleFox = Sprite.SizeY <= 1;
            base.OnJump(littleFox ? 1.1 : 0.9);
        }

        public override void Land()
        {
            doubleJumping = false;
            base.Land();
        }

        public override Entity Attack(bool held)
        {
            // Held input, blocked input or crouching gives no attack.
            if (held || !CanTakeInput() || IsCrouched || WasForceCrouched)
                return null;

            if (State == PlayerState.YuzuSnow)
            {
                // Projectile forms return the created entity; the Armor melee returns null.
                return this.Shoot<IceProjectile, IceProjectile.TypeFactory>(IceProjectile.Factory);
            }
            else if (State == PlayerState.YuzuDragon)
            {
                return this.Shoot<Fireball, Fireball.TypeFactory>(Fireball.Factory);
            }
            else if (State == PlayerState.YuzuArmor && !MeleeAttack.Active)
            {
                // A 48 by 20 hit box offset (0, 2), with the air-spin flag when airborne; this
                // does not start while a melee is already active.
                Melee(new Rectangle(0, 2, 48, 20), 10, OnGround ? MeleeAttackFlags.None : MeleeAttackFlags.AirSpin, 0, 0.85);
                Audio.PlaySound(AssetType.SfxMelee, 2, GetRandomPitch(0.9, 0.2));
            }

            return null;
        }

        public override void Die(bool fade)
        {
            // Forms other than fox and default drop at once to fox when super, else to default;
            // State is then set to YuzuDefault in every case.
            base.Die(fade);
            switch (this.State)
            {
                case PlayerState.YuzuFox:
                case PlayerState.YuzuDefault:
                    break;

                default:
                    if (IsSuper)
                        ChangeState(PlayerState.YuzuFox, true);
                    else
                        ChangeState(PlayerState.YuzuDefault, true);
                    break;
            }

            this.State = PlayerState.YuzuDefault;
        }

        protected override bool IsImmune(IDamageSource source)
        {
            // Wall-stick immunity, or lava damage while in the Dragon form with no vehicle.
            return WallStickImmunity ||
                (source == TileInfo.LavaDamage && this.State == PlayerState.YuzuDragon && this.VehicleType == VehicleType.None);
        }

        protected override double GetPowerDownScalar(IDamageSource source)
        {
            var baseScalar = base.GetPowerDownScalar(source);
            if (source != TileInfo.LavaDamage)
            {
                return baseScalar;
            }
            // By enum order, any state above YuzuDefault takes half the lava power-down, e.g. base
            // 1 becomes 0.5.
            var scalar = (int)State > (int)PlayerState.YuzuDefault ? .5 : 1;

            return baseScalar * scalar;
        }

        protected override ISpriteFrame GetTex()
        {
            // Melee, wall sticking and a vehicle that draws the player stationary all use the base
            // frame before any form-specific frame.
            if (MeleeAttack.Active || WallSticking || Vehicle != null && Vehicle.RenderPlayerStationary)
                return base.GetTex();

            if (GetTexSpecial(out var tex))
            {
                return tex;
            }
            else if (doubleJumping)
            {
                // The double-jump frame shows while SpeedY is below 0; the first frame otherwise
                // clears doubleJumping and falls through to the base frame.
                var sprite = Sprite.GetDoubleJump(animState, Carrying);
                if (SpeedY < 0)
                    return sprite;
                else
                    doubleJumping = false;
            }
            else if (gliding && SpeedY > 0)
            {
                return Sprite.GetGliding(animState, Carrying);
            }

            return base.GetTex();
        }

        protected override ISpriteFrame GetSprinting()
        {
            // A shark that is water-walking sprints with the separate water-walk sprite.
            if (State == PlayerState.YuzuShark && IsWaterWalking)
                return sharkWaterWalkSprite.GetSprinting(animState, Carrying);

            return base.GetSprinting();
        }

        /// <summary>
        /// Needs the shark form, ki speed of at least 0.78, some horizontal speed and no vehicle.
        /// </summary>
        public bool CanWaterWalk => State == PlayerState.YuzuShark && kiSpeed >= MinWaterWalkKiSpeed && SpeedX != 0 && Vehicle == null;
        public bool IsWaterWalking { get; set; }

        public override bool IsWorseState(PlayerState state)
        {
            var curState = this.State;
            if (IsSuper)
                curState = Core.GameState.Super.CachedState;

            // While super, the cached pre-super state is compared instead. By enum order, a state
            // is worse only when the current one is above YuzuDefault and the new one is at or
            // below it: Dragon to Default is worse, Dragon to Bird is not.
            return curState > PlayerState.YuzuDefault && state <= PlayerState.YuzuDefault;
        }

        public override int JumpCount => State == PlayerState.YuzuBird && Vehicle == null ? 2 : 1;
        public override bool AdvanceSwimPhysics => State == PlayerState.YuzuShark && Vehicle == null;
        public override bool SlipPhysics => base.SlipPhysics && State != PlayerState.YuzuSnow;
        /// <summary>
        /// A Bootie vehicle always breaks blocks; otherwise the fox form cannot, and neither can
        /// any form on a Cloud.
        /// </summary>
        public override bool CanBreakBlocks => this.VehicleType == VehicleType.Bootie || (this.State != PlayerState.YuzuFox && this.VehicleType != VehicleType.Cloud);
        public override bool ImmuneToLava => State == PlayerState.YuzuDragon && this.VehicleType == VehicleType.None;
        public override PlayerType? Type => PlayerType.Yuzu;
        public override PlayerState? Super => PlayerState.YuzuSuperFox;
        public override double DefaultGrav => DefaultGravScalar;
        public override bool CanButtSlide => base.CanButtSlide || IsWaterWalking;

        public override bool IsIncompatibleState(PlayerState state)
        {
            // Relies on enum order; anything outside YuzuFox..YuzuShark is not a form of this
            // character.
            return state < PlayerState.YuzuFox || state > PlayerState.YuzuShark;
        }

        protected override void ApplyPowerDownEffects(PlayerState state)
        {
            switch (state)
            {
                case PlayerState.YuzuFox: Die(); break;
                // Damage steps default down to fox, fox to death, and any other form to default.
                case PlayerState.YuzuDefault: ChangeState(PlayerState.YuzuFox, false); break;
                default: ChangeState(PlayerState.YuzuDefault, false); break;
            }
        }

        public override bool TryJump()
        {
            var result = base.TryJump();
            // Any successful jump marks doubleJumping, which GetTex, Animate and ResetAnimation
            // then consult.
            if (result)
                doubleJumping = true;
            return result;
        }

        protected override AssetType OverworldSpriteAsset => AssetType.YuzuOverworldSprite;

        protected override AssetType? DanceSpriteAsset => AssetType.YuzuDanceSprite;

        public override void Animate()
        {
            // The default animation path defers wholly to the base.
            if (IsDefaultAnim())
            {
                base.Animate();
                return;
            }

            if (!PoweringUpDown && IsSuper)
            {
                // Picks one of four palette sets: slow or normal by SuperFoxSlow, and
                // reduced-flashing or not by Core.ReduceFlashing.
                var palettes = Core.GameState.Super.SuperFoxSlow ? Core.ReduceFlashing ? superFoxPalettesSlowLF : superFoxPalettesSlow : Core.ReduceFlashing ? superFoxPalettesLF : superFoxPalettes;
                if (palettes != null && palettes.Length > 0)
                {
                    // The phase moves 9 per second when slow and 12 otherwise; phase 13.4 with 5
                    // palettes picks index 3.
                    Core.GameState.Super.SuperFoxPal += Time.GameElapsed.TotalSeconds * (Core.GameState.Super.SuperFoxSlow ? 9 : 12);
                    Pal = Palette.GetPalette(palettes[Calc.Floor(Core.GameState.Super.SuperFoxPal) % palettes.Length]);
                }
            }

            if (AnimateBootie())
                return;

            // Frame rates per second: 6 times SuperChargeSpeedScalar during a super charge, 15 for
            // a spin jump, 20 for a double jump, and 15 for Earth's post special.
            if (IsSuperCharge)
            {
                frame += Time.GameElapsed.TotalSeconds * 6 * SuperChargeSpeedScalar;
                return;
            }
            if (Kicking)
            {
                base.Animate();
                return;
            }
            if (InLiquid && !OnGround)
            {
                base.Animate();
                return;
            }
            if (Jumping)
            {
                if (JumpStyle == JumpStyle.Spin)
                {
                    frame += Time.GameElapsed.TotalSeconds * 15;
                    return;
                }
                else if (doubleJumping)
                {
                    frame += Time.GameElapsed.TotalSeconds * 20;
                    return;
                }
            }
            if (specialAnim == SpecialAnim.Post && State == PlayerState.YuzuEarth)
            {
                frame += Time.GameElapsed.TotalSeconds * 15;
                return;
            }
            if (Moving)
            {
                // The multiplier is -1 when lastMoveDir and SpeedX differ in sign, so the walk
                // cycle plays in reverse; a zero lastMoveDir counts as forward.
                var directionMult = lastMoveDir == 0 ? 1 : Math.Sign(lastMoveDir) == Math.Sign(SpeedX) ? 1 : -1;
                // Moving advances speed times 5 frames per sixtieth of a second.
                frame += directionMult * GetSpeed() * 5 * Time.GameElapsed.TotalSeconds * 60;
            }
            else
            {
                // Idle advances 0.2 frames per sixtieth of a second, scaled by AnimSpeed.
                frame += 0.2 * Time.GameElapsed.TotalSeconds * 60 * AnimSpeed;
                return;
            }
        }

        public override void ResetAnimation()
        {
            // Skipped during a special animation or a double jump, so those animations are not
            // restarted.
            if (specialAnim == 0 && !doubleJumping)
                base.ResetAnimation();
        }

        protected override bool ShouldMakeDust()
        {
            // No dust while water walking.
            if (IsWaterWalking)
                return false;
            return base.ShouldMakeDust();
        }

        protected override BaseAI CreateAI()
        {
            // Yuzu has no AI of its own.
            return null;
        }

        protected override Entity _Clone()
        {
            // The clone copies only ID, data, position and the IsPlayer flag.
            return new Yuzu(ID, data, new Vector2(X, Y)) { IsPlayer = IsPlayer };
        }

        private ISprite sharkWaterWalkSprite;
    }
}
