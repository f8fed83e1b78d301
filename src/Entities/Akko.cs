/*
 * Defines a player character that fires missiles, takes no power-ups and has no transformation
 * type. The constructor subscribes to animation events, which trigger shield and giggle sounds.
 * Attack reuses the Fireball projectile, swapping its sprite and poof effect. Taking a power-down
 * leads to Die, which forces the KiriDefault state.
 */
using Franca;
using RalsaFen.Sprites;

using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class Akko : Player {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            // Adds this class's public and private instance fields to the list before the base
            // class adds its own.
            return base.GatherFields(fields.Add(typeof(Akko).GetFields(PubPrivInst)));
        }

        public Akko(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public Akko(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.AkkoSprite), data, pos) {
            Activated = true;
            CanBeLit = true;

            // Hooking here means events from every animation this instance plays reach the sound
            // handler below.
            animState.OnAnimEvent += AnimState_OnAnimEvent;
        }

        private void AnimState_OnAnimEvent(string name) {
            switch(name) {
            case "shield1":
                Audio.PlaySound(AssetType.SfxShield, 1, GetRandomPitch(1, 0.2));
                break;
            case "shield2":
                // Same sound as shield1, but its pitch centres on the super-charge speed scalar
                // instead of 1.
                Audio.PlaySound(AssetType.SfxShield, 1, GetRandomPitch(SuperChargeSpeedScalar, 0.2));
                break;
            case "giggle":
                Giggle();
                break;
            }
        }

        public static void Giggle() {
            Audio.PlaySound(AssetType.SfxGiggle, 1, GetRandomPitch(1.025, 0.05));
        }

        #region Player State

        /// <summary>
        /// Left empty so the base class's default state switching does nothing for this character.
        /// </summary>
        public override void ChangeStateDefault(bool immediate) { }

        protected override void ChangeSprite(PlayerState state) { }

        #endregion

        #region Abilities

        public override void Special(bool held) {
            // Input-blocked moments swallow the special instead of passing it to the vehicle.
            if (!CanTakeInput())
                return;

            VehicleSpecial(held);
        }

        // Attack - Fire missle
        public override Entity Attack(bool held) {
            if (held || !CanTakeInput()) {
                return null;
            }

            // Refiring is blocked only during the first two frames of emote 5, the one started
            // below after a shot. At frame 1 of that emote, Attack returns null; from frame 2 on,
            // a new missile may fire.
            if (!IsEmoting || EmoteIndex != 5 || animState.Frame >= 2) {
                Entity entity = this.Shoot<Fireball, Fireball.TypeFactory>(Fireball.Factory);
                if (entity != null) {
                    // The emote starts only when Shoot produced an entity, so a failed shot leaves
                    // the animation unchanged.
                    Emote(new EmoteAnim(5, 1, false, false));
                    entity.SetSprite(Assets.Get<ISprite>(AssetType.ParticleAkkoMissileH));
                    if (entity is Fireball f) {
                        f.CustomPoofSprite = AssetType.ParticleAkkoMissilePoof;
                    }
                    return entity;
                }
            }

            return null;
        }

        #endregion

        #region Damage

        public override void Die(bool fade) {
            base.Die(fade);
            // State is also assigned directly, so it reads KiriDefault once this call returns.
            ChangeState(PlayerState.KiriDefault, true);
            State = PlayerState.KiriDefault;
        }

        protected override bool IsImmune(IDamageSource source) {
            return false;
        }

        #endregion

        #region Stats

        public override int JumpCount => 1;

        public override bool IsSuper => false;

        #endregion

        #region Transformations

        public override PlayerType? Type => null;

        #endregion

        #region Sprite

        protected override ISpriteFrame GetTex() {
            if (MeleeAttack.Active || (Vehicle != null && Vehicle.RenderPlayerStationary)) {
                return base.GetTex();
            }

            // The special texture is used only when no melee attack is active and no vehicle draws
            // the player stationary.
            if (GetTexSpecial(out ISpriteFrame tex)) {
                return tex;
            }

            return base.GetTex();
        }

        /// <summary>
        /// No state counts as worse, and every state counts as incompatible.
        /// </summary>
        public override bool IsWorseState(PlayerState state) => false;

        public override bool IsIncompatibleState(PlayerState state) => true;

        protected override void ApplyPowerDownEffects(PlayerState state) {
            // Any power-down is fatal, since there is no smaller form to drop to.
            Die();
        }

        protected override AssetType OverworldSpriteAsset => AssetType.AkkoOverworldSprite;

        protected override AssetType? DanceSpriteAsset => AssetType.AkkoDanceSprite;

        #endregion

        #region Animation

        public override void Animate() {
            if (IsDefaultAnim()) {
                base.Animate();
                return;
            }

            if (AnimateBootie()) {
                return;
            }

            if (Kicking) {
                base.Animate();
            } else if (InLiquid && !OnGround) {
                base.Animate();
            }else if (Moving) {
                // The direction is 1 when lastMoveDir is 0 or has the same sign as SpeedX. For
                // example, lastMoveDir -1 with SpeedX 2 gives -1, so the walk cycle plays
                // backward.
                int dir = lastMoveDir == 0 ? 1 : Math.Sign(lastMoveDir) == Math.Sign(SpeedX) ? 1 : -1;
                // The elapsed seconds times 60 scale the step to one unit per 1/60 s. When not
                // moving, the frame advances 0.2 per such tick.
                frame += dir * GetSpeed() * 5 * Time.GameElapsed.TotalSeconds * 60;
            } else
                frame += 0.2 * Time.GameElapsed.TotalSeconds * 60;
        }

        public override void ResetAnimation() {
            // While a special animation runs, its frame is kept instead of being reset.
            if (specialAnim == SpecialAnim.None) {
                base.ResetAnimation();
            }
        }

        #endregion

        #region Misc

        protected override BaseAI CreateAI() => null;

        protected override Entity _Clone() {
            // Only the ID, data, position and IsPlayer carry over. Everything else starts fresh
            // from the constructor.
            return new Akko(ID, data, new Vector2(X, Y)) { IsPlayer = IsPlayer };
        }

        #endregion
    }
}
