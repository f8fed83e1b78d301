/*
 * Defines a boss entity that dies after five counted hits, with all damage routed through its
 * AIBenkei controller. Super, projectile, melee and stomp damage share one pattern. If the AI is
 * invulnerable the hit is refused; otherwise the AI is told it was hit, hp drops by one, and the
 * boss dies at zero. Without an AIBenkei the default handling applies, although a stomp still
 * bounces. Freeze slows animation and movement by BossFrozenScalar for two seconds, measured
 * against speeds captured in Activate, and Pacify makes it a non-enemy with no AI.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities
{
    public class Benkei : Entity, IMeleeAttacker, IPacifiable, IBoss
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Benkei).GetFields(PubPrivInst)));
        }

        /// <summary>
        /// Defaults to true when the JSON has no bool "enemy"; Pacify clears it.
        /// </summary>
        private bool isEnemy;

        public Benkei(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        {
        }

        /// <summary>
        /// Shared by all four damage handlers and only ever decremented here, so five counted hits
        /// take it from 5 to 0 and trigger Die.
        /// </summary>
        int hp = 5;
        public Benkei(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.BenkeiSprite), data, pos)
        {
            ActorName = "EarthGuardian";
            // Animation events are subscribed here so the "doublestab" event plays the melee
            // sound.
            animState.OnAnimEvent += AnimState_OnAnimEvent;
        }

        private void AnimState_OnAnimEvent(string name)
        {
            if (name == "doublestab")
            {
                Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(0.8, 0.1));
            }
        }

        /// <summary>
        /// These are baselines captured in Activate; Update multiplies them while frozen and
        /// restores them otherwise, so they must be captured before Update runs with Activated set.
        /// </summary>
        double originalAnimSpeed;
        double originalBaseScalar;

        public override void Activate()
        {
            base.Activate();
            originalAnimSpeed = AnimSpeed;
            originalBaseScalar = SpeedScalar.BaseScalar;
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            if (json.ContainsKey("enemy") &&
                json["enemy"].IsBool)
            {
                isEnemy = (bool)json["enemy"];
            }
            else
            {
                isEnemy = true;
            }
        }

        public override SuperDamageResult OnTakeSuperDamage(Entity source)
        {
            AIBenkei ai = AI as AIBenkei;
            if (ai != null)
            {
                // An invulnerable hit returns Invincible and leaves hp untouched.
                if (ai.IsInvulnerable())
                    return SuperDamageResult.Invincible;
                else
                    ai.Hit();
                // On the killing hit, DeathAudioPlayed is set right after Die; every counted hit,
                // including the last, returns SfxOnly.
                hp--;
                if (hp <= 0)
                {
                    Die();
                    DeathAudioPlayed = true;
                }
                return SuperDamageResult.SfxOnly;
            }
            return SuperDamageResult.ApplyDefault;
        }

        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        {
            AIBenkei ai = AI as AIBenkei;
            if (ai != null)
            {
                if (ai.IsInvulnerable())
                    return ProjectileDamageResult.Invincible;
                else
                    ai.Hit();
                hp--;
                if (hp <= 0)
                {
                    Die();
                    DeathAudioPlayed = true;
                }
                // Every counted projectile hit returns PlaySfx.
                return ProjectileDamageResult.PlaySfx;
            }
            return ProjectileDamageResult.ApplyDefault;
        }

        public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        {
            AIBenkei ai = AI as AIBenkei;
            if (ai != null)
            {
                if (ai.IsInvulnerable())
                    return MeleeDamageResult.Invincible;
                else
                    ai.Hit();
                hp--;
                if (hp <= 0)
                {
                    Die();
                    DeathAudioPlayed = true;
                }
                // Every counted melee hit returns PlaySfx.
                return MeleeDamageResult.PlaySfx;
            }
            return MeleeDamageResult.ApplyDefault;
        }

        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            AIBenkei ai = AI as AIBenkei;
            if (ai != null)
            {
                if (ai.IsInvulnerable())
                    return StompResult.Deflect;
                else
                    ai.Hit();
                hp--;
                if (hp <= 0)
                {
                    Die();
                    DeathAudioPlayed = true;
                }
            }
            // A stomp returns Bounce unless the AI is invulnerable, even when there is no
            // AIBenkei.
            return StompResult.Bounce;
        }

        bool frozen;
        TimeSpan freezeTimeout;
        /// <summary>
        /// Each call moves the timeout to two seconds after now, so repeated freezes extend the
        /// effect instead of stacking slowdowns.
        /// </summary>
        public override void Freeze()
        {
            frozen = true;
            freezeTimeout = Time.Game + TimeSpan.FromSeconds(2);
        }

        public override void Update()
        {
            base.Update();
            if (Activated)
            {
                // Speeds and palette are rewritten every update: frozen applies the "frozen"
                // palette, and unfrozen always resets to the default palette.
                if (Time.Game >= freezeTimeout)
                    frozen = false;
                if (frozen)
                {
                    AnimSpeed = originalAnimSpeed * BossFrozenScalar;
                    // Only the base scalar is scaled; the current CustomScalar is carried over
                    // unchanged.
                    SpeedScalar = new SpeedScalar(originalBaseScalar * BossFrozenScalar, SpeedScalar.CustomScalar);
                    Pal = Palette.GetPalette("frozen");
                }
                else
                {
                    AnimSpeed = originalAnimSpeed;
                    SpeedScalar = new SpeedScalar(originalBaseScalar, SpeedScalar.CustomScalar);
                    Pal = Palette.DefaultPalette;
                }
            }
        }

        protected override BaseAI CreateAI()
        {
            return new AIBenkei(this, -1, -1);
        }

        protected override Entity _Clone()
        {
            return new Benkei(this.ID, this.data, new Vector2(this.X, this.Y));
        }

        protected override ISpriteFrame GetTex()
        {
            // While dead or dying, frame 0 of the hurt emote is drawn instead of the normal
            // animation.
            if (Dead || Dying)
            {
                animState.Frame = animState.LastFrame = 0;
                return Sprite.GetEmote(animState, false, AIBenkei.HurtEmoteIndex);
            }
            else
                return base.GetTex();
        }

        public override double AccelerationScalar
        {
            get
            {
                AIBenkei ai = AI as AIBenkei;
                // Without an AIBenkei the base acceleration applies; otherwise the AI supplies it.
                if (ai == null) return base.AccelerationScalar;

                return ai.GetAccelerationScalar();
            }
        }
        public override bool ApplyMovementPhysics
        {
            get
            {
                return true;
            }
        }
        public override int Points
        {
            get
            {
                return 5000;
            }
        }
        public override bool IsEnemy
        {
            get
            {
                return isEnemy;
            }
        }
        public void Pacify()
        {
            // Clearing AI also disables the damage and freeze logic that depends on AIBenkei, so
            // later hits fall back to default handling.
            isEnemy = false;
            AI = null;
        }

        public override Rectangle GetHitbox()
        {
            var hitbox = base.GetHitbox();
            // The hitbox reaches 6 units higher than the base box, with the other edges unchanged.
            return Rectangle.FromLTRB(hitbox.Left, hitbox.Top - 6, hitbox.Right, hitbox.Bottom);
        }

        public override bool WalkOffSideOfWorld
        {
            get
            {
                return false;
            }
        }
        public MeleeAttackInst MeleeAttack { get; set; }

        AnimState IMeleeAttacker.AnimState
        {
            get { return animState; }
        }

        /// <summary>
        /// Wall-sticking is never possible for this boss.
        /// </summary>
        bool IMeleeAttacker.TryWallStick()
        {
            return false;
        }

        bool IMeleeAttacker.WallSticking
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Forwards the end of a melee attack to the AI when one is attached.
        /// </summary>
        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
            AIBenkei ai = AI as AIBenkei;
            if (ai != null)
            {
                ai.MeleeAttackEnded(attack);
            }
        }
    }
}
