/*
 * GhostArmor is a ghostly boss that takes three hits from stomps, projectiles, melee or super
 * attacks, passing each hit to its AIGhostArmor and dying on the third. Freeze slows its animation
 * and movement for two seconds, and Update restores them from values captured in Activate.
 * Animation events move its hitbox forward during emote 5 and play a sound when it has risen.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Franca;

using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class GhostArmor : Entity, IMeleeAttacker, IBoss
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(GhostArmor).GetFields(PubPrivInst)));
        }
        
        int hp = 3;
        private int pattern = 0;

        private bool frozen;
        private TimeSpan freezeTimeout;

        public GhostArmor(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public GhostArmor(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.GhostArmorSprite), data, pos)
        {
            // While CanBeKilled is false, every damage handler below rejects the hit before
            // touching hp.
            CanBeKilled = false;
            DoNotAutoActivate = true;

            Emote(new EmoteAnim(14, TimeSpan.FromSeconds(-1), 1, false, false));

            // The handler toggles shiftHitbox, which GetHitbox reads, so the hitbox follows named
            // events in the animation.
            animState.OnAnimEvent += AnimState_OnAnimEvent;
        }
        
        void AnimState_OnAnimEvent(string name)
        {
            switch (name)
            {
                case "hitboxshift":
                    shiftHitbox = true;
                    break;
                case "hitboxdefault":
                    shiftHitbox = false;
                    break;
                case "risen":
                    Audio.PlaySound(AssetType.SfxRisen, 1.5);
                    break;
            }
        }

        private double originalAnimSpeed;
        private double originalBaseScalar;

        public override void Activate()
        {
            base.Activate();
            // These are captured on activation as the unfrozen baseline. Update rebuilds the
            // speeds from them every frame, so repeated freezes never compound the slowdown.
            this.originalAnimSpeed = this.AnimSpeed;
            this.originalBaseScalar = this.SpeedScalar.BaseScalar;
        }

        public override void SetProperties(JVal json)
        {
            IsGhostly = true;

            base.SetProperties(json);

            if (json.ContainsKey("ghostArmorPattern"))
            {
                if (json["ghostArmorPattern"].IsNumber)
                {
                    pattern = (int)json["ghostArmorPattern"];
                }
            }
        }
        
        /// <summary>
        /// The four damage handlers share one sequence: refuse when not killable, notify the AI,
        /// decrement hp, and at hp ≤ 0 set DeathAudioPlayed before calling Die. Starting from 3,
        /// the third accepted hit of any kind kills; only the returned result differs between
        /// handlers.
        /// </summary>
        public override SuperDamageResult OnTakeSuperDamage(Entity source)
        {
            if (!CanBeKilled)
            {
                return SuperDamageResult.Invincible;
            }

            if (this.AI is AIGhostArmor aiGhostArmor)
            {
                aiGhostArmor.Hit();
            }

            hp--;

            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }

            return SuperDamageResult.SfxOnly;
        }

        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        {
            if (!CanBeKilled)
            {
                return ProjectileDamageResult.Missed;
            }

            if (this.AI is AIGhostArmor aiGhostArmor)
            {
                aiGhostArmor.Hit();
            }

            hp--;

            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }

            return ProjectileDamageResult.PlaySfx;
        }

        public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        {
            if (!CanBeKilled)
            {
                return MeleeDamageResult.Missed;
            }

            if (this.AI is AIGhostArmor aiGhostArmor)
            {
                aiGhostArmor.Hit();
            }

            hp--;

            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }

            return MeleeDamageResult.PlaySfx;
        }

        /// <summary>
        /// A stomp on an unkillable boss falls back to the base entity's handling instead of
        /// returning a fixed result.
        /// </summary>
        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            if (!CanBeKilled)
            {
                return base.Stomped(eventInfo);
            }

            if (this.AI is AIGhostArmor aiGhostArmor)
            {
                aiGhostArmor.Hit();
            }

            hp--;

            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            
            return StompResult.Bounce;
        }

        protected override ISpriteFrame GetTex()
        {
            if (Dead || Dying)
            {
                // Pinning the animation to frame 0 means a dead or dying boss shows the first
                // frame of emote 16.
                animState.Frame = animState.LastFrame = 0;

                return Sprite.GetEmote(animState, false, 16);
            }

            return base.GetTex();
        }

        public override void Update()
        {
            base.Update();

            if (Activated)
            {
                // freezeTimeout starts at zero, so the boss stays unfrozen until Freeze sets a
                // time in the future.
                if (Time.Game >= freezeTimeout)
                {
                    this.frozen = false;
                }

                if (this.frozen)
                {
                    // Both speeds are scaled from the stored originals; a BossFrozenScalar of 0.5,
                    // for instance, would halve animation and movement speed. The custom part of
                    // the speed scalar is kept.
                    this.AnimSpeed = this.originalAnimSpeed * Entity.BossFrozenScalar;
                    this.SpeedScalar = new SpeedScalar(this.originalBaseScalar * Entity.BossFrozenScalar, SpeedScalar.CustomScalar);

                    this.Pal = Palette.GetPalette("frozen");
                }
                else
                {
                    this.AnimSpeed = this.originalAnimSpeed;
                    this.SpeedScalar = new SpeedScalar(this.originalBaseScalar, SpeedScalar.CustomScalar);

                    this.Pal = Palette.DefaultPalette;
                }
            }
        }

        private bool shiftHitbox;

        public override Rectangle GetHitbox()
        {
            // During emote 5 with the event flag set, the box moves 13 units right, or left when
            // Mirror is set: a Left of 100 becomes 113, or 87 when mirrored.
            if (IsEmoting && EmoteIndex == 5 && shiftHitbox)
            {
                var hb = base.GetHitbox();

                var x = Mirror ? Calc.Round(hb.Left - 13d) : Calc.Round(hb.Left + 13d);

                return new Rectangle(x, hb.Top, hb.Width, hb.Height);
            }

            // Clearing the flag outside emote 5 keeps a shift left over from one emote 5 from
            // carrying into the next.
            shiftHitbox = false;
            return base.GetHitbox();
        }

        protected override BaseAI CreateAI()
        {
            // pattern comes from ghostArmorPattern in SetProperties and is 0 if that key is
            // absent.
            return new AIGhostArmor(this, -1, -1, pattern);
        }

        protected override Entity _Clone()
        {
            return new GhostArmor(ID, this.data, new Vector2(X, Y));
        }

        public override bool ApplyMovementPhysics => true;
        public override int Points => 3000;
        public override bool SlipPhysics => false;
        public override bool WalkOffSideOfWorld => false;

        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
            if (this.AI is AIGhostArmor aiGhostArmor)
            {
                aiGhostArmor.MeleeAttackEnded(attack);
            }
        }

        public MeleeAttackInst MeleeAttack
        {
            get;
            set;
        }

        AnimState IMeleeAttacker.AnimState => this.animState;

        /// <summary>
        /// The boss never sticks to walls during melee attacks.
        /// </summary>
        bool IMeleeAttacker.TryWallStick() => false;
        bool IMeleeAttacker.WallSticking => false;

        public override void Freeze()
        {
            this.frozen = true;
            // Each call restarts the two-second window, so repeated freezes extend the slowdown
            // rather than stack it.
            this.freezeTimeout = Time.Game + TimeSpan.FromSeconds(2);
        }
    }
}
