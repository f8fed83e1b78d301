/*
 * A boss built on Kiri that keeps its own sprite, has its own hit points and can be frozen or
 * pacified. Every damage entry point runs the same check: an immune source or an invulnerable
 * state gives a no-hit result, and anything else goes through OnDamaged. OnDamaged lowers hp,
 * notifies AIErin and kills Erin at zero. Update handles freeze expiry each frame while Activated.
 * Update and OnDamaged both call hooks on AIErin whenever it is the current AI.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class Erin : Kiri, IPacifiable, IArcher, IBoss {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Erin).GetFields(PubPrivInst)));
        }

        public Erin(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

        /// <summary>
        /// Each successful hit removes one point, so the fifth hit kills.
        /// </summary>
        private int hp = 5;
        public Erin(int id, JVal data, Vector2 pos) : base(id, data, pos) {
            Activated = false;
            Sprite = Assets.Get<ISprite>(AssetType.ErinSprite);
            IsPlayer = false;
            DoNotActivateWhenSpawned = false;
            DoNotAutoActivate = false;
            DrawOrder = SpriteDrawOrder.Default | SpriteDrawOrder.Foreground;
        }

        public override void Activate() {
            base.Activate();
            // The speeds are captured after base activation so that freezing can scale them and
            // unfreezing can restore them. Update applies them only while Activated.
            originalAnimSpeed = AnimSpeed;
            originalCustomScalar = SpeedScalar.CustomScalar;
        }

        protected override void TryRevive() {
            return; // Erin doesn't get this powerup
        }

        public override void SetDefaultCutsceneSprite() {
            return; // We don't want to touch Erin's sprite
        }

        public override void ChangeStateDefault(bool immediate) {
            return; // We don't want to touch Erin's sprite
        }

        public override void ChangeState(PlayerState desiredState, bool immediate) {
            return; // We don't want to touch Erin's sprite
        }

        protected override void ChangeSprite(PlayerState state) {
            return; // We don't want to touch Erin's sprite
        }

        /// <summary>
        /// Every state is reported as worse.
        /// </summary>
        public override bool IsWorseState(PlayerState state) {
            return true;
        }

        /// <summary>
        /// Shooting only turns Erin toward the given direction.
        /// </summary>
        void IArcher.StartShoot(Direction dir) {
            Face(dir);
        }

        public override void SetProperties(JVal json) {
            base.SetProperties(json);
            // Hostility comes from a boolean "enemy" property. A missing or non-boolean value
            // leaves Erin an enemy.
            if (json.ContainsKey("enemy") && json["enemy"].IsBool) {
                isEnemy = (bool)json["enemy"];
            } else {
                isEnemy = true;
            }
        }

        public bool IsInvulnerable() {
            // Emote 2 is also the pose GetTex locks in on death. If not emoting it, AIErin
            // decides, and with no AIErin only being hidden protects Erin.
            if (IsEmoting && EmoteIndex == 2) {
                return true;
            } else if (AI is AIErin ai) {
                return ai.IsInvulnerable();
            } else {
                return !Visible;
            }
        }

        /// <summary>
        /// The source is not looked at, so every accepted hit costs exactly one point. AIErin is
        /// told before the death check, so it also sees the killing hit.
        /// </summary>
        private void OnDamaged(Entity source) {
            hp--;
            if (AI is AIErin ai) {
                ai.OnTakeDamage();
            }
            if (hp <= 0) {
                Die();
                // Set right after Die.
                DeathAudioPlayed = true;
            }
        }

        public override SuperDamageResult OnTakeSuperDamage(Entity source) {
            if (IsImmuneTo(source) || IsInvulnerable()) {
                return SuperDamageResult.Invincible;
            }
            OnDamaged(source);
            return SuperDamageResult.SfxOnly;
        }
        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source) {
            if (IsImmuneTo(source) || IsInvulnerable()) {
                return ProjectileDamageResult.Invincible;
            }
            OnDamaged(source);
            return ProjectileDamageResult.PlaySfx;
        }
        public override MeleeDamageResult OnTakeMeleeDamage(Entity source) {
            if (IsImmuneTo(source) || IsInvulnerable()) {
                return MeleeDamageResult.Invincible;
            }
            OnDamaged(source);
            return MeleeDamageResult.PlaySfx;
        }
        /// <summary>
        /// A stomp is deflected whenever damage would be refused, and otherwise the stomper
        /// bounces.
        /// </summary>
        public override StompResult Stomped(StompEventInfo eventInfo) {
            if (IsImmuneTo(eventInfo.Stomper) || IsInvulnerable()) {
                return StompResult.Deflect;
            }
            OnDamaged(eventInfo.Stomper);
            return StompResult.Bounce;
        }
        public override void Freeze() {
            frozen = true;
            // The timeout is reset to two seconds from now, so repeated freezes extend the freeze
            // rather than stack.
            freezeTimeout = Time.Game + TimeSpan.FromSeconds(2);
        }

        public override void Update() {
            base.Update();
            if (AI is AIErin ai) {
                ai.OnParentUpdate();
            }
            if (Activated) {
                // freezeTimeout starts at zero, so before any Freeze this clears frozen on the
                // first activated update.
                if (Time.Game >= freezeTimeout) {
                    frozen = false;
                }
                if (frozen) {
                    // While frozen, both speeds are scaled from the saved originals and not from
                    // current values, so the scaling does not compound from frame to frame.
                    AnimSpeed = originalAnimSpeed * BossFrozenScalar;
                    SpeedScalar = new SpeedScalar(SpeedScalar.BaseScalar, originalCustomScalar * BossFrozenScalar);
                    Pal = Palette.GetPalette("frozen");
                } else {
                    AnimSpeed = originalAnimSpeed;
                    SpeedScalar = new SpeedScalar(SpeedScalar.BaseScalar, originalCustomScalar);
                    // Outside a freeze the palette is reset every activated frame, so any other
                    // palette set on Erin is overwritten.
                    Pal = Palette.DefaultPalette;
                }
            }
        }
        protected override ISpriteFrame GetTex() {
            // Set Erin to be static upon death or defeat
            if (Dead || Dying) {
                // Resetting both frame fields holds the death pose on the first frame of emote 2.
                animState.Frame = 0;
                animState.LastFrame = 0;
                return Sprite.GetEmote(animState, false, 2);
            } else {
                return base.GetTex();
            }
        }

        protected override BaseAI CreateAI() {
            // The AI gets the current overworld index minus two; world 4, for example, gives 2.
            return new AIErin(this, Core.GameState.CurrentOverworld.WorldIndex - 2);
        }

        public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order) {
            // The foreground pass only draws the ult arrows, through an ended and restarted batch
            // with deferred nearest-filter repeat settings, and then reopens a palette batch. This
            // needs an open batch on entry, and the base foreground draw is skipped.
            if (order == SpriteDrawOrder.Foreground) {
                batch.End();
                batch.Begin(BatchSortMode.Deferred, TextureFilter.Nearest, TextureWrap.Repeat);
                RenderUltArrow(batch, pos, UltArrows);
                batch.End();
                batch.BeginPalette();
            } else {
                base.Render(batch, pos, order);
            }
        }

        protected override Entity _Clone() {
            // Unlike the other entity clones, this one also copies IsPlayer.
            return new Erin(ID, data, new Vector2(X, Y)) { IsPlayer = IsPlayer };
        }

        public void Pacify() {
            isEnemy = false;
            // With AI cleared, IsInvulnerable falls back to visibility and Update no longer calls
            // the AIErin hook.
            AI = null;
        }

        public override bool IsEnemy => isEnemy;

        private bool isEnemy;
        private bool frozen;
        private TimeSpan freezeTimeout;
        private double originalAnimSpeed;
        private double originalCustomScalar;

        public AggregateMovement UltArrows { get; set; }
        public override PlayerType? Type => null;
        public override bool HasSlowFallAnim => false;
    }
}
