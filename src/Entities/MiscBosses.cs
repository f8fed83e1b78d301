/*
 * Defines three guardian bosses, a fourth boss that can be set up as a decoy, and a player-like
 * actor that cannot be harmed. Each boss reads an "enemy" flag in SetProperties, and that flag
 * defaults to true. Each boss saves its animation speed and base speed scalar in Activate, and
 * each boss's Update rescales them from those saved values while a two-second Freeze deadline is
 * running. The hp-tracking bosses lose one hp per unblocked hit of any kind and die at zero,
 * notifying their AI and letting it clean up before the base Die runs. Pacify clears the enemy
 * flag and drops the AI, which also switches off the AI-driven branches below.
 */
using Franca;
using Franca.Audio;
using KeraLua;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
    /// <summary>
    /// A boss with no hp countdown: when not a decoy, one stomp kills it and the other damage kinds
    /// use the base handling. A decoy ignores every damage kind, loses its hitbox late in its
    /// emote, and flags itself Dead once that emote is perma-frozen.
    /// </summary>
    public class Nobunyaga : Entity, IMeleeAttacker, IPacifiable, IBoss
    {
        /// <summary>
        /// Set from the "enemy" property, which defaults to true. Pacify clears it, and it gates
        /// the decoy behaviour in Activate, Update and GetHitbox.
        /// </summary>
        private bool isEnemy;
        /// <summary>
        /// Set from "decoyNya"; a true value also clears CanBeKilled.
        /// </summary>
        private bool decoy;
        private bool frozen;
        /// <summary>
        /// Game time at which the current freeze ends. Its default of zero is already past, so
        /// Update keeps frozen false until Freeze is first called.
        /// </summary>
        private TimeSpan freezeTimeout;
        /// <summary>
        /// Baselines are captured in Activate so the freeze branch in Update multiplies a fixed
        /// value each frame instead of compounding on its own output.
        /// </summary>
        private double originalAnimSpeed;
        private double originalBaseScalar;

        /// <summary>
        /// Adds the fields declared on this class to the list and hands the result to the base, so
        /// each level of the hierarchy contributes its own fields.
        /// </summary>
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Nobunyaga).GetFields(PubPrivInst)));
        }

        /// <summary>
        /// Converts the placement rectangle to a position and defers to the position constructor.
        /// </summary>
        public Nobunyaga(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

        private int hp = 1;

        public Nobunyaga(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.NobunyagaSprite), data, pos)
        {
            // Keeps any ActorName already set by the base constructor and only falls back to the
            // literal when it is null.
            ActorName = ActorName ?? "FireGuardian";
            animState.OnAnimEvent += AnimState_OnAnimEvent;
        }

        private void AnimState_OnAnimEvent(string name)
        {
            // The "burning" animation event plays its sound only when the boss is visible.
            if (name == "burning")
                PlaySoundIfVisible(AssetType.SfxBurning, 2, 1);
        }

        public override void Activate()
        {
            base.Activate();
            // Taken after base.Activate, so the baselines reflect whatever the base activation
            // leaves in place.
            originalAnimSpeed = AnimSpeed;
            originalBaseScalar = SpeedScalar.BaseScalar;
            // Only an enemy decoy starts this emote. Update watches it becoming perma-frozen to
            // mark the decoy Dead, and GetHitbox empties the hitbox from frame 24 of it.
            if (decoy && isEnemy)
            {
                Emote(new EmoteAnim(1, TimeSpan.FromSeconds(-1), 1, false, false));
            }
        }

        /// <summary>
        /// A "decoyNya" value that is missing or not a bool leaves decoy unchanged. For "enemy",
        /// only a bool value is taken, and the early return skips the fallback. A missing or
        /// non-bool value, such as the string "no", leaves isEnemy true.
        /// </summary>
        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            if (json.ContainsKey("decoyNya"))
            {
                if (json["decoyNya"].IsBool)
                {
                    decoy = (bool)json["decoyNya"];
                    if (decoy)
                    {
                        CanBeKilled = false;
                    }
                }
            }
            if (json.ContainsKey("enemy"))
            {
                if (json["enemy"].IsBool)
                {
                    isEnemy = (bool)json["enemy"];
                    return;
                }
            }
            isEnemy = true;
        }

        /// <summary>
        /// The decoy reports itself invincible to super damage; otherwise the base default applies.
        /// </summary>
        public override SuperDamageResult OnTakeSuperDamage(Entity source)
        {
            if (decoy)
            {
                return SuperDamageResult.Invincible;
            }
            return SuperDamageResult.ApplyDefault;
        }

        /// <summary>
        /// Projectiles miss a decoy outright, rather than hitting an invincible target.
        /// </summary>
        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        {
            if (decoy)
            {
                return ProjectileDamageResult.Missed;
            }
            return ProjectileDamageResult.ApplyDefault;
        }

        public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        {
            if (decoy)
            {
                return MeleeDamageResult.Missed;
            }
            return MeleeDamageResult.ApplyDefault;
        }

        /// <summary>
        /// A non-decoy dies from a single stomp and bounces the stomper. A decoy returns None, so
        /// the stomp has no effect.
        /// </summary>
        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            if (decoy)
            {
                return StompResult.None;
            }
            else
            {
                Die();
                return StompResult.Bounce;
            }
        }

        /// <summary>
        /// A repeated call restarts the window at two seconds from now; it does not add to the time
        /// left.
        /// </summary>
        public override void Freeze()
        {
            frozen = true;
            freezeTimeout = Time.Game + TimeSpan.FromSeconds(2);
        }

        /// <summary>
        /// When not an enemy, whether because "enemy" was false or because of Pacify, idle shows
        /// the special wind-up frame instead of the base idle.
        /// </summary>
        protected override ISpriteFrame GetIdle()
        {
            if (!IsEnemy)
            {
                return Sprite.GetSpecialWindUp(animState, Carrying);
            }
            else return base.GetIdle();
        }

        public override void Update()
        {
            base.Update();

            // Requires isEnemy, so a pacified decoy is never flagged Dead by this check.
            if (decoy && isEnemy)
            {
                if (IsEmotePermaFrozen)
                {
                    Dead = true;
                }
            }

            // Skipped before activation because the baselines are still 0 then and would zero the
            // speeds.
            if (Activated)
            {
                // Checked before the frozen branch so that the first frame past the deadline
                // already restores normal speed and palette.
                if (Time.Game >= freezeTimeout)
                {
                    frozen = false;
                }

                if (frozen)
                {
                    // For example, with a baseline of 1.0 the animation speed becomes
                    // BossFrozenScalar exactly. Only the base part of SpeedScalar is scaled, and
                    // CustomScalar is carried over.
                    AnimSpeed = originalAnimSpeed * BossFrozenScalar;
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

        /// <summary>
        /// While dying, the texture is pinned to the first frame of emote 16 by resetting the frame
        /// counters every call.
        /// </summary>
        protected override ISpriteFrame GetTex()
        {
            if (Dying)
            {
                animState.Frame = animState.LastFrame = 0;
                return Sprite.GetEmote(animState, false, 16);
            }
            return base.GetTex();
        }

        /// <summary>
        /// Creates no AI of its own. AccelerationScalar and MeleeAttackEnded only delegate when an
        /// AIBenkei is assigned to AI by other means.
        /// </summary>
        protected override BaseAI CreateAI()
        {
            return null;
        }

        /// <summary>
        /// Only ID, data and the current position go into the copy; frozen state and other runtime
        /// fields of this instance are not passed on.
        /// </summary>
        protected override Entity _Clone()
        {
            return new Nobunyaga(ID, data, new Vector2(X, Y));
        }

        /// <summary>
        /// Clearing AI also stops the AIBenkei delegation, and the false IsEnemy switches the idle
        /// frame in GetIdle.
        /// </summary>
        public void Pacify()
        {
            isEnemy = false;
            AI = null;
        }

        public override Rectangle GetHitbox()
        {
            // From animation frame 24 of the decoy emote the hitbox is empty, so nothing can touch
            // the decoy for the rest of that emote.
            if (decoy && isEnemy && IsEmoting)
            { 
                if (animState.Frame >= 24)
                {
                    return Rectangle.Empty;
                }
            }
            return base.GetHitbox();
        }

        public override double AccelerationScalar
        {
            get
            {
                // Defers to the Benkei AI's acceleration scalar when that AI drives this boss;
                // otherwise the base value is used.
                if (AI is AIBenkei bk)
                {
                    return bk.GetAccelerationScalar();
                }
                else return base.AccelerationScalar;
            }
        }

        public override bool ApplyMovementPhysics => true;

        public override int Points => 5000;

        public override bool IsEnemy => isEnemy;

        public override bool WalkOffSideOfWorld => false;

        /// <summary>
        /// Forwards end-of-attack notices to an AIBenkei so it can react. With any other AI or
        /// none, the notice is dropped.
        /// </summary>
        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
            if (AI is AIBenkei bk)
            {
                bk.MeleeAttackEnded(attack);
            }
        }

        public MeleeAttackInst MeleeAttack { get; set; }

        /// <summary>
        /// Explicit interface members expose the animation state to melee code and report that this
        /// boss never sticks to walls.
        /// </summary>
        AnimState IMeleeAttacker.AnimState => animState;

        bool IMeleeAttacker.TryWallStick() => false;

        bool IMeleeAttacker.WallSticking => false;
    }

    /// <summary>
    /// An airborne boss with five hp. Hits of any kind are blocked by source immunity, by emotes 16
    /// and 7, or by invisibility. Each unblocked hit goes through OnDamaged, which also informs
    /// AIKojiro, and the AI is updated after every base Update.
    /// </summary>
    public class Kojiro : Entity, IMeleeAttacker, IArenaEntity, IPacifiable, IBoss
    {
        private bool isEnemy;
        private bool frozen;
        private TimeSpan freezeTimeout;
        private double originalAnimSpeed;
        private double originalBaseScalar;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Kojiro).GetFields(PubPrivInst)));
        }

        public Kojiro(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

        /// <summary>
        /// Five unblocked hits kill; see OnDamaged.
        /// </summary>
        private int hp = 5;

        public Kojiro(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.KojiroSprite), data, pos)
        {
            // Unlike Nobunyaga, any ActorName set earlier is overwritten here.
            ActorName = "AirGuardian";
        }

        public override void Activate()
        {
            base.Activate();
            originalAnimSpeed = AnimSpeed;
            originalBaseScalar = SpeedScalar.BaseScalar;
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            // Only a bool "enemy" value is taken; a missing or differently typed value leaves
            // isEnemy true.
            if (json.ContainsKey("enemy"))
            {
                if (json["enemy"].IsBool)
                {
                    isEnemy = (bool)json["enemy"];
                    return;
                }
            }
            isEnemy = true;
        }

        /// <summary>
        /// Emotes 16 and 7 protect the boss even while it is visible. Outside them, protection
        /// depends only on visibility: emoting index 3 while visible gives false, and being
        /// invisible in any other state gives true.
        /// </summary>
        public bool IsInvulnerable()
        {
            if (IsEmoting)
            {
                if (EmoteIndex == 16 || EmoteIndex == 7)
                {
                    return true;
                }
            }
            return !Visible;
        }

        /// <summary>
        /// The order is decrement, then notify AIKojiro, then die at zero. For example, at hp 1 a
        /// hit leaves 0, the AI still hears about the hit, and then Die runs with the death sound
        /// already flagged as played.
        /// </summary>
        private void OnDamaged(Entity source)
        {
            hp--;
            if (AI is AIKojiro koji)
            {
                koji.OnTakeDamage();
            }
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
        }

        /// <summary>
        /// All four handlers share the same gate, so immunity to the source and IsInvulnerable
        /// block every damage kind alike.
        /// </summary>
        public override SuperDamageResult OnTakeSuperDamage(Entity source)
        {
            if (IsImmuneTo(source) || IsInvulnerable())
            {
                return SuperDamageResult.Invincible;
            }
            OnDamaged(source);
            return SuperDamageResult.SfxOnly;
        }

        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        {
            if (IsImmuneTo(source) || IsInvulnerable())
            {
                return ProjectileDamageResult.Invincible;
            }
            OnDamaged(source);
            return ProjectileDamageResult.PlaySfx;
        }

        public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        {
            if (IsImmuneTo(source) || IsInvulnerable())
            {
                return MeleeDamageResult.Invincible;
            }
            OnDamaged(source);
            return MeleeDamageResult.PlaySfx;
        }

        /// <summary>
        /// A blocked stomp normally deflects the stomper, but during emote 7 it returns None
        /// instead.
        /// </summary>
        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            if (IsImmuneTo(eventInfo.Stomper) || IsInvulnerable())
            {
                if (EmoteIndex == 7)
                {
                    return StompResult.None;
                }
                return StompResult.Deflect;
            }
            OnDamaged(eventInfo.Stomper);
            return StompResult.Bounce;
        }

        /// <summary>
        /// AIKojiro is cleaned up before the base death runs, as long as the AI is still assigned.
        /// </summary>
        public override void Die(bool fade)
        {
            if (AI is AIKojiro koji)
            {
                koji.CleanUp();
            }
            base.Die(fade);
        }

        public override void Freeze()
        {
            frozen = true;
            freezeTimeout = Time.Game + TimeSpan.FromSeconds(2);
        }

        public override void Update()
        {
            base.Update();

            // Runs after base.Update on every frame, even before activation, for as long as an
            // AIKojiro is assigned.
            if (AI is AIKojiro koji)
            {
                koji.OnParentUpdate();
            }

            if (Activated)
            {
                if (Time.Game >= freezeTimeout)
                {
                    frozen = false;
                }

                if (frozen)
                {
                    AnimSpeed = originalAnimSpeed * BossFrozenScalar;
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

        /// <summary>
        /// Also covers Dead, unlike Nobunyaga, so the pinned emote 16 frame stays after death
        /// finishes.
        /// </summary>
        protected override ISpriteFrame GetTex()
        {
            if (Dead || Dying)
            {
                animState.Frame = animState.LastFrame = 0;
                return Sprite.GetEmote(animState, false, 16);
            }
            return base.GetTex();
        }

        protected override BaseAI CreateAI()
        {
            return new AIKojiro(this);
        }

        protected override Entity _Clone()
        {
            return new Kojiro(ID, data, new Vector2(X, Y));
        }

        public void Pacify()
        {
            isEnemy = false;
            AI = null;
        }

        public override bool ApplyMovementPhysics => false;

        public override int Points => 5000;

        /// <summary>
        /// Hostility depends on the "enemy" setting and on the emote: an enabled guardian
        /// stops counting as an enemy only during emote 7.
        /// </summary>
        public override bool IsEnemy
        {
            // For example, when enabled and playing emote 3 it is an enemy, but when playing emote
            // 7 it is not.
            get => isEnemy && (!IsEmoting || EmoteIndex != 7);
        }

        /// <summary>
        /// Becoming invisible, which IsInvulnerable treats as protection, does not count as a
        /// defeat for the arena.
        /// </summary>
        bool IArenaEntity.DefeatedIfInvisible => false;

        bool IArenaEntity.CountsAsArenaEnemy => true;

        public override bool WalkOffSideOfWorld => false;

        /// <summary>
        /// This boss needs no cleanup when a melee attack ends.
        /// </summary>
        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
        }

        public MeleeAttackInst MeleeAttack { get; set; }

        AnimState IMeleeAttacker.AnimState => animState;

        bool IMeleeAttacker.TryWallStick() => false;

        bool IMeleeAttacker.WallSticking => false;
    }

    /// <summary>
    /// A three-hp boss without physics. Each unblocked hit starts emote 16 and asks AIKaguya to
    /// teleport. Update then chains emote 16 into the vanish emote 2, and emote 2 into hiding the
    /// boss and its platform. IsEnemy is true only while not emoting or while channeling, so hits
    /// are blocked during every other emote.
    /// </summary>
    public class Kaguya : Entity, IArenaEntity, IPacifiable, IBoss
    {
        /// <summary>
        /// The only emote index during which IsEnemy stays true and hits still land.
        /// </summary>
        public const int ChannelingEmote = 1;
        private bool isEnemy;
        private bool frozen;
        private TimeSpan freezeTimeout;
        private double originalAnimSpeed;
        private double originalBaseScalar;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Kaguya).GetFields(PubPrivInst)));
        }

        public Kaguya(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

        private int hp = 3;

        public Kaguya(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.KaguyaSprite), data, pos)
        {
            ActorName = "IceGuardian";

            // Switched off at construction; ApplyMovementPhysics is also false for this boss.
            ApplyPhysics = false;
        }

        public override void Activate()
        {
            base.Activate();
            originalAnimSpeed = AnimSpeed;
            originalBaseScalar = SpeedScalar.BaseScalar;
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            if (json.ContainsKey("enemy"))
            {
                if (json["enemy"].IsBool)
                {
                    isEnemy = (bool)json["enemy"];
                    return;
                }
            }
            isEnemy = true;
        }

        /// <summary>
        /// The gate is IsEnemy, so a pacified boss, or one playing any emote other than channeling,
        /// is invincible. On the killing hit, the emote and teleport still start after Die.
        /// </summary>
        public override SuperDamageResult OnTakeSuperDamage(Entity source)
        {
            if (!IsEnemy)
            {
                return SuperDamageResult.Invincible;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            // A negative duration is passed, so the emote's end comes from Update's perma-frozen
            // check rather than a timer.
            Emote(new EmoteAnim(16, TimeSpan.FromSeconds(-1), 1.33, false, false));
            if (AI is AIKaguya kag)
            {
                kag.StartTeleport();
            }
            return SuperDamageResult.SfxOnly;
        }

        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        {
            if (!IsEnemy)
            {
                return ProjectileDamageResult.Invincible;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            Emote(new EmoteAnim(16, TimeSpan.FromSeconds(-1), BossBoopedAnimSpeed, false, false));
            if (AI is AIKaguya kag)
            {
                kag.StartTeleport();
            }
            return ProjectileDamageResult.PlaySfx;
        }

        public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        {
            if (!IsEnemy)
            {
                return MeleeDamageResult.Invincible;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            Emote(new EmoteAnim(16, TimeSpan.FromSeconds(-1), BossBoopedAnimSpeed, false, false));
            if (AI is AIKaguya kag)
            {
                kag.StartTeleport();
            }
            return MeleeDamageResult.PlaySfx;
        }

        /// <summary>
        /// A stomp on a non-enemy returns None and does nothing; otherwise it counts as a hit like
        /// the other damage kinds.
        /// </summary>
        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            if (!IsEnemy)
            {
                return StompResult.None;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            Emote(new EmoteAnim(16, TimeSpan.FromSeconds(-1), BossBoopedAnimSpeed, false, false));
            if (AI is AIKaguya kag)
            {
                kag.StartTeleport();
            }
            return StompResult.Bounce;
        }

        /// <summary>
        /// Lets AIKaguya clean up before the base death runs.
        /// </summary>
        public override void Die(bool fade)
        {
            if (AI is AIKaguya kag)
            {
                kag.CleanUp();
            }
            base.Die(fade);
        }

        public override void Freeze()
        {
            frozen = true;
            freezeTimeout = Time.Game + TimeSpan.FromSeconds(2);
        }

        public override void Update()
        {
            // This chain only runs while an AIKaguya is assigned, so a pacified boss, whose AI is
            // null, never vanishes this way. It runs before base.Update.
            if (AI is AIKaguya kag)
            {
                if (IsEmotePermaFrozen)
                {
                    // The end of vanish emote 2 hides the boss and the AI's current platform.
                    // While the boss is invisible it still counts as an arena enemy, because
                    // DefeatedIfInvisible is false.
                    if (EmoteIndex == 2)
                    {
                        Visible = false;
                        StopEmoting();
                        kag.HideCurrentPlatform();
                    }
                    else if (EmoteIndex == 16)
                    {
                        StopEmoting();
                        Emote(new EmoteAnim(2, TimeSpan.FromSeconds(-1), 2.25, false, false));
                        Audio.PlaySound(AssetType.SfxTeleportVanish, 2, 1, false);
                    }
                }
            }

            base.Update();

            if (Activated)
            {
                if (Time.Game >= freezeTimeout)
                {
                    frozen = false;
                }

                if (frozen)
                {
                    AnimSpeed = originalAnimSpeed * BossFrozenScalar;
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

        /// <summary>
        /// Dead or dying pins the texture to the first frame of emote 16.
        /// </summary>
        protected override ISpriteFrame GetTex()
        {
            if (Dead || Dying)
            {
                animState.Frame = animState.LastFrame = 0;
                return Sprite.GetEmote(animState, false, 16);
            }
            return base.GetTex();
        }

        protected override BaseAI CreateAI()
        {
            return new AIKaguya(this);
        }

        protected override Entity _Clone()
        {
            return new Kaguya(ID, data, new Vector2(X, Y));
        }

        public void Pacify()
        {
            isEnemy = false;
            AI = null;
        }

        public override bool ApplyMovementPhysics => false;

        public override int Points => 5000;

        /// <summary>
        /// For example, when enabled it is an enemy while idle or playing emote 1, and not an enemy
        /// while playing emote 16 or 2.
        /// </summary>
        public override bool IsEnemy => isEnemy && (!IsEmoting || EmoteIndex == ChannelingEmote);

        bool IArenaEntity.DefeatedIfInvisible => false;

        bool IArenaEntity.CountsAsArenaEnemy => true;

        public override bool WalkOffSideOfWorld => false;
    }

    /// <summary>
    /// A three-hp boss with a run-speed base scalar. Two public flags, Repositioning and
    /// BackDashing, pick its frame, the buzz sound, physics and invulnerability. Hits are blocked
    /// while it repositions or plays emote 16, and each unblocked hit calls AIMusashi.Hit.
    /// </summary>
    public class Musashi : Entity, IMeleeAttacker, IPacifiable, IBoss
    {
        private bool isEnemy;
        private bool frozen;
        private TimeSpan freezeTimeout;
        private double originalAnimSpeed;
        private double originalBaseScalar;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Musashi).GetFields(PubPrivInst)));
        }

        public Musashi(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }

        private int hp = 3;

        public Musashi(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.MusashiSprite), data, pos)
        {
            ActorName = "WaterGuardian";

            // Running speed becomes the base scalar, with a custom scalar of 1.
            SpeedScalar = new SpeedScalar(RunSpeedScalar, 1);

            // AnimSpeed is divided by the scalar just set. Activate later saves this reduced value
            // as the baseline that the freeze logic scales and restores.
            AnimSpeed /= SpeedScalar;

            animState.OnAnimEvent += AnimState_OnAnimEvent;
        }

        private void AnimState_OnAnimEvent(string name)
        {
            // The "dp2" event plays the rising strike sound at a random pitch, whether or not the
            // boss is visible.
            if (name == "dp2")
            {
                Audio.PlaySound(AssetType.SfxRisingStrike, 2, Player.GetRandomPitch(1.1, 1), false);
            }
        }

        public override void Activate()
        {
            base.Activate();
            originalAnimSpeed = AnimSpeed;
            originalBaseScalar = SpeedScalar.BaseScalar;
        }

        /// <summary>
        /// Only a bool "enemy" value is taken; otherwise isEnemy stays true.
        /// </summary>
        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            if (json.ContainsKey("enemy"))
            {
                if (json["enemy"].IsBool)
                {
                    isEnemy = (bool)json["enemy"];
                    return;
                }
            }
            isEnemy = true;
        }

        protected override ISpriteFrame GetIdle()
        {
            // An enemy Musashi idles on emote 1 frames; once it is not an enemy, it uses the base
            // idle.
            if (IsEnemy)
            {
                return Sprite.GetEmote(animState, Carrying, 1);
            }
            return base.GetIdle();
        }

        /// <summary>
        /// Blocked while repositioning or playing emote 16; otherwise the hit reduces hp, Die runs
        /// at zero, and then AIMusashi.Hit runs even on the killing hit.
        /// </summary>
        public override SuperDamageResult OnTakeSuperDamage(Entity source)
        {
            if (Repositioning || (IsEmoting && EmoteIndex == 16))
            {
                return SuperDamageResult.Invincible;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            if (AI is AIMusashi mus)
            {
                mus.Hit();
            }
            return SuperDamageResult.SfxOnly;
        }

        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        {
            if (Repositioning || (IsEmoting && EmoteIndex == 16))
            {
                return ProjectileDamageResult.Invincible;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            if (AI is AIMusashi mus)
            {
                mus.Hit();
            }
            return ProjectileDamageResult.PlaySfx;
        }

        public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        {
            if (Repositioning || (IsEmoting && EmoteIndex == 16))
            {
                return MeleeDamageResult.Invincible;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            if (AI is AIMusashi mus)
            {
                mus.Hit();
            }
            return MeleeDamageResult.PlaySfx;
        }

        /// <summary>
        /// Blocked stomps deflect the stomper instead of bouncing it.
        /// </summary>
        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            if (Repositioning || (IsEmoting && EmoteIndex == 16))
            {
                return StompResult.Deflect;
            }
            hp--;
            if (hp <= 0)
            {
                DeathAudioPlayed = true;
                Die();
            }
            if (AI is AIMusashi mus)
            {
                mus.Hit();
            }
            return StompResult.Bounce;
        }

        /// <summary>
        /// Holds the buzz started while repositioning, so the sound starts only once per
        /// reposition. It is released only after repositioning ends and the sound has stopped
        /// playing, which lets the next reposition start a new buzz.
        /// </summary>
        ISoundInstance buzzSound;

        protected override ISpriteFrame GetTex()
        {
            if (!Repositioning && buzzSound != null)
            {
                if (buzzSound.State != AudioState.Playing)
                {
                    buzzSound = null;
                }
            }
            // Priority order is dead or dying, then emote 16, then repositioning, then back
            // dashing, then base. Repositioning during emote 16 shows the base frame and starts no
            // buzz.
            if (Dead || Dying)
            {
                animState.Frame = animState.LastFrame = 0;
                return Sprite.GetEmote(animState, false, 16);
            }
            if (IsEmoting && EmoteIndex == 16)
            {
                return base.GetTex();
            }
            else if (Repositioning)
            {
                // The buzz is started from texture lookup, so it plays whenever a repositioning
                // frame is fetched.
                if (buzzSound == null)
                    buzzSound = Audio.PlaySound(AssetType.SfxBuzz, 1, 1, false);
                return Sprite.GetRise(animState, Carrying);
            }
            else if (BackDashing)
            {
                return Sprite.GetSkidding(animState, Carrying);
            }
            return base.GetTex();
        }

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
                if (Time.Game >= freezeTimeout)
                {
                    frozen = false;
                }

                if (frozen)
                {
                    AnimSpeed = originalAnimSpeed * BossFrozenScalar;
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

        /// <summary>
        /// Passes true to AIMusashi.CleanUp before the base death runs.
        /// </summary>
        public override void Die(bool fade)
        {
            if (AI is AIMusashi mus)
            {
                mus.CleanUp(true);
            }
            base.Die(fade);
        }

        protected override BaseAI CreateAI()
        {
            return new AIMusashi(this);
        }

        protected override Entity _Clone()
        {
            return new Musashi(ID, data, new Vector2(X, Y));
        }

        public void Pacify()
        {
            isEnemy = false;
            AI = null;
        }

        /// <summary>
        /// Movement physics are turned off for the length of a back dash.
        /// </summary>
        public override bool ApplyMovementPhysics => !BackDashing;

        public override int Points => 5000;

        public override bool IsEnemy => isEnemy;

        /// <summary>
        /// Public flags with no logic of their own; GetTex, ApplyMovementPhysics and the damage
        /// gates read them.
        /// </summary>
        public bool BackDashing
        {
            get; set;
        }

        public bool Repositioning
        {
            get; set;
        }

        public override bool WalkOffSideOfWorld => false;

        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
            if (AI is AIBenkei bk)
            {
                bk.MeleeAttackEnded(attack);
            }
        }

        /// <summary>
        /// Holds the current melee attack for code that works through IMeleeAttacker.
        /// </summary>
        public MeleeAttackInst MeleeAttack { get; set; }

        AnimState IMeleeAttacker.AnimState => animState;

        bool IMeleeAttacker.TryWallStick() => false;

        bool IMeleeAttacker.WallSticking => false;
    }

    /// <summary>
    /// A Player subclass used as a scripted actor. It is always activated, every damage kind misses
    /// or is blocked, and its state and sprite changes are ignored. A power-down kills it, and
    /// death resets its state to KiriDefault.
    /// </summary>
    public class GenericPlayerActor : Player
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(GenericPlayerActor).GetFields(PubPrivInst)));
        }

        public GenericPlayerActor(int id, JVal data, RectangleF area, string name, ISprite sprite, bool isPlayer) : this(id, data, PositionFromArea(area), name, sprite, isPlayer)
        {
        }

        /// <summary>
        /// A null sprite falls back to the Akko sprite.
        /// </summary>
        public GenericPlayerActor(int id, JVal data, Vector2 pos, string name, ISprite sprite, bool isPlayer) : base(id, sprite ?? Assets.Get<ISprite>(AssetType.AkkoSprite), data, pos, default)
        {
            Activated = true;
            CanBeLit = true;
            // Name is taken from ActorName, then the name argument, then a fresh GUID string. With
            // both null, each actor gets a unique name, which is then copied into ActorName.
            Name = ActorName ?? name ?? Guid.NewGuid().ToString();
            if (ActorName == null)
            {
                ActorName = Name;
            }
            IsPlayer = isPlayer;
        }

        public GenericPlayerActor(int id, JVal data, Vector2 pos) : this(id, data, pos, null, null, false)
        {
        }

        /// <summary>
        /// "spriteName" is matched case-insensitively against the AssetType enum. Any exception
        /// from Assets.Get is swallowed, leaving the previous sprite in place, as does a non-string
        /// value or a name that does not parse.
        /// </summary>
        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            if (json.ContainsKey("spriteName"))
            {
                var val = json["spriteName"];
                if (val.IsString && Enum.TryParse((string)json["spriteName"], true, out AssetType t))
                {
                    try
                    {
                        Sprite = Assets.Get<ISprite>(t);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Every damage kind misses or reports invincible, so this actor never takes damage.
        /// </summary>
        public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        {
            return MeleeDamageResult.Missed;
        }

        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        {
            return ProjectileDamageResult.Missed;
        }

        public override SuperDamageResult OnTakeSuperDamage(Entity source)
        {
            return SuperDamageResult.Invincible;
        }

        /// <summary>
        /// Hit, ChangeStateDefault and ChangeSprite do nothing here, so the Player state machine
        /// cannot alter this actor through them.
        /// </summary>
        protected override void Hit(IDamageSource source)
        {
        }

        public override void ChangeStateDefault(bool immediate)
        {
        }

        protected override void ChangeSprite(PlayerState state)
        {
        }

        /// <summary>
        /// Only the vehicle special is offered, and only when input is allowed.
        /// </summary>
        public override void Special(bool held)
        {
            if (!CanTakeInput())
                return;
            VehicleSpecial(held);
        }

        /// <summary>
        /// Every path returns null, so this actor never produces an attack entity.
        /// </summary>
        public override Entity Attack(bool held)
        {
            if (!held)
            {
                if (!CanTakeInput())
                    return null;
            }
            return null;
        }

        /// <summary>
        /// After the base death, the state is forced to KiriDefault both through ChangeState with
        /// immediate set and by direct assignment.
        /// </summary>
        public override void Die(bool fade)
        {
            base.Die(fade);
            ChangeState(PlayerState.KiriDefault, true);
            State = PlayerState.KiriDefault;
        }

        protected override bool IsImmune(IDamageSource source)
        {
            return false;
        }

        /// <summary>
        /// Melee attacks and stationary vehicle rendering take the base frame first. Otherwise a
        /// special-animation frame from GetTexSpecial wins, and the base frame is the fallback.
        /// </summary>
        protected override ISpriteFrame GetTex()
        {
            if (MeleeAttack.Active)
            {
                return base.GetTex();
            }
            if (Vehicle != null && Vehicle.RenderPlayerStationary)
            {
                return base.GetTex();
            }

            if (GetTexSpecial(out var special))
            {
                return special;
            }
            return base.GetTex();
        }

        /// <summary>
        /// No state counts as worse and every state counts as incompatible.
        /// </summary>
        public override bool IsWorseState(PlayerState state)
        {
            return false;
        }

        public override bool IsIncompatibleState(PlayerState state)
        {
            return true;
        }

        /// <summary>
        /// Any power-down kills the actor instead of changing its state.
        /// </summary>
        protected override void ApplyPowerDownEffects(PlayerState state)
        {
            Die();
        }

        protected override AssetType OverworldSpriteAsset => AssetType.AkkoOverworldSprite;

        protected override AssetType? DanceSpriteAsset => AssetType.AkkoDanceSprite;

        /// <summary>
        /// Default animations, bootie animation and kicking are handled by their own paths first.
        /// Swimming off the ground uses the base animation. On the ground, the frame counter
        /// advances faster while moving than while idle.
        /// </summary>
        public override void Animate()
        {
            if (IsDefaultAnim())
            {
                base.Animate();
                return;
            }
            else if (AnimateBootie())
            {
                return;
            }
            else if (Kicking)
            {
                base.Animate();
                return;
            }

            if (InLiquid && !OnGround)
            {
                base.Animate();
                return;
            }
            else if (Moving)
            {
                int directionMult;
                // With no previous move direction, animation runs forward. Otherwise it runs
                // backwards when the previous move direction and the current horizontal speed have
                // opposite signs.
                if (lastMoveDir == 0)
                {
                    directionMult = 1;
                }
                else
                {
                    directionMult = (Math.Sign(lastMoveDir) != Math.Sign(SpeedX)) ? -1 : 1;
                }

                // For example, with a GetSpeed of 1 and a 1/60 second step, the frame advances by
                // 1 × 5 × (1/60) × 60 = 5.
                frame += directionMult * GetSpeed() * 5 * Time.GameElapsed.TotalSeconds * 60;
            }
            else
            {
                // When not moving, the frame advances slowly: 0.2 per 1/60 second, or 12 frames
                // per second.
                frame += 0.2 * Time.GameElapsed.TotalSeconds * 60;
                return;
            }

        }

        public override void ResetAnimation()
        {
            // A running special animation is left alone; only when none is active does the base
            // reset run.
            if (specialAnim == SpecialAnim.None)
            {
                base.ResetAnimation();
            }
        }

        protected override BaseAI CreateAI()
        {
            return null;
        }

        /// <summary>
        /// The copy carries over ActorName, the current Sprite and IsPlayer, so it keeps the same
        /// name and look.
        /// </summary>
        protected override Entity _Clone()
        {
            return new GenericPlayerActor(ID, data, new Vector2(X, Y), ActorName, Sprite, IsPlayer);
        }

        /// <summary>
        /// Fixed traits of this actor: a single jump, never super, and no player type.
        /// </summary>
        public override int JumpCount => 1;

        public override bool IsSuper => false;

        public override PlayerType? Type => null;
    }
}
