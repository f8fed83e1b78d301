/*
 * Drives a two-weapon boss enemy as a coroutine that runs once per tick. Routine measures the
 * nearest player's horizontal distance and height and starts a wind-up emote for an anti-air
 * swing, a stab combo, or a sword or club dash; otherwise AIChase walks it closer. When a wind-up
 * emote finishes, Routine hands off to MeleeAttackEnded. That method plays one combo stage as a
 * melee attack and gives it the next stage index as its slot, so the chain moves on as each attack
 * ends. The emote field holds the pending stage and is shared by Routine, Hit and
 * MeleeAttackEnded; Hit interrupts with a hurt emote that Routine answers with an anti-air
 * counter.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class AIBenkei : BaseAI
    {
        /// <summary>
        /// AIChase gets a spot distance of 200000, zero stealth effectiveness and facing ignored,
        /// with jumping off. ResetXRight defaults to the spawn X and ResetXLeft to 19 units left of
        /// it, e.g. spawn X 40 gives 40 and 21.
        /// </summary>
        public AIBenkei(Entity parent, int resetXRight = -1, int resetXLeft = -1)
            : base(parent)
        {
            chaseAI = new AIChase(Parent, 200000, AssetType.None, 0, false);
            chaseAI.Jump = false;
            melee = parent as IMeleeAttacker;
            // Field initializers run before this body, so stabHurtbox is already set. The far stab
            // box copies it with the right edge pushed out by dashClubAttackFarEmoteIndex, 60 + 12
            // = 72, which gives a reach of 72/16 = 4.5 units in Routine's distance checks.
            farStabHurtbox = Rectangle.FromLTRB(stabHurtbox.Left, stabHurtbox.Top, stabHurtbox.Right + dashClubAttackFarEmoteIndex, stabHurtbox.Bottom);
            ResetXRight = resetXRight < 0 ? parent.X : resetXRight;
            ResetXLeft = resetXLeft < 0 ? ResetXRight - resetRightToLeftDist : resetXLeft;
        }

        public const int resetRightToLeftDist = 19;

        public const int HurtEmoteIndex = 16;

        private const double emoteAnimSpeed = 1.15;

        /// <summary>
        /// Emote indices double as combo stage numbers. MeleeAttackEnded plays stage n with slot n
        /// + 1, so each group must stay consecutive: 1–4 stab, 5–8 sword dash, 9–12 club dash,
        /// 13–15 air.
        /// </summary>
        private const int stabWindUpEmoteIndex = 1;
        private const int stabAttack1EmoteIndex = 2;
        private const int stabAttack2EmoteIndex = 3;
        private const int stabAttack3EmoteIndex = 4;

        private const int dashSwordWindUpEmoteIndex = 5;
        private const int dashSwordDashEmoteIndex = 6;
        private const int dashSwordAttackHighEmoteIndex = 7;
        private const int dashSwordAttackFarEmoteIndex = 8;
        /// <summary>
        /// Used both as the custom speed scalar during the sword dash and as the extra units added
        /// to the stab range check in Routine.
        /// </summary>
        private const double dashSwordSpeed = 1.75;

        private const int dashClubWindUpEmoteIndex = 9;
        private const int dashClubDashEmoteIndex = 10;
        private const int dashClubAttackHighEmoteIndex = 11;
        private const int dashClubAttackFarEmoteIndex = 12;
        private const double dashClubSpeed = 1.2;

        private const double tetsuboAnimSpeed = 0.85;

        private const int airWindUpEmoteIndex = 13;
        private const int airAttack1EmoteIndex = 14;
        private const int airAttack2EmoteIndex = 15;

        /// <summary>
        /// wasLastDashSword makes DashAttack alternate weapons. wasLastAttackDash blocks two dashes
        /// in a row until a stab clears it. doDashAttack, set by Hit, makes the end of the stab
        /// combo go straight into a dash.
        /// </summary>
        private bool wasLastDashSword;
        private bool wasLastAttackDash;
        private bool doDashAttack;

        /// <summary>
        /// Set by Hit; cleared when Benkei walks again or an anti-air wind-up ends. While it is
        /// set, IsInvulnerable returns true.
        /// </summary>
        private bool hurt;

        private AIChase chaseAI;
        private IMeleeAttacker melee;
        /// <summary>
        /// Stage index waiting to be acted on once the current emote ends; 0 means nothing is
        /// pending.
        /// </summary>
        private int emote;

        public double ResetXRight;
        public double ResetXLeft;

        private TimeSpan lastHurtTime;

        private Rectangle stabHurtbox = new Rectangle(0, 2, 60, 20);
        private Rectangle farStabHurtbox = new Rectangle(0, 2, 60, 20);
        private Rectangle airHurtbox = Rectangle.FromLTRB(-20, 0, 32, 48);
        private Rectangle swordHighHurtbox = Rectangle.FromLTRB(-32, 0, 40, 53);
        private Rectangle swordFarHurtbox = Rectangle.FromLTRB(16, 0, 48, 32);
        private Rectangle tetsuboHighHurtbox = Rectangle.FromLTRB(-32, 0, 56, 64);
        private Rectangle tetsuboFarHurtbox = Rectangle.FromLTRB(16, 0, 73, 48);

        /// <summary>
        /// Damage gets through only mid-emote or mid-attack, at least 1.25 seconds after the last
        /// hit, and with hurt clear. Standing or walking with no emote counts as invulnerable.
        /// </summary>
        public bool IsInvulnerable()
        {
            var isAttacking = melee != null && melee.MeleeAttack.Active;
            if (Time.Game - lastHurtTime < TimeSpan.FromSeconds(1.25))
                return true;
            if (!Parent.IsEmoting && !isAttacking)
                return true;
            return hurt;
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                Entity target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);

                bool allowMove = true;

                // A dash interrupted by Hit would otherwise keep its 1.75 or 1.2 scalar during the
                // hurt emote.
                if (Parent.EmoteIndex == HurtEmoteIndex)
                {
                    Parent.SpeedScalar = new SpeedScalar(Parent.SpeedScalar.BaseScalar, 1);
                }

                if (Parent.IsEmoting)
                {
                    // While an emote plays, only the two dash emotes let AIChase keep moving
                    // Benkei; every wind-up and swing holds him still.
                    if (emote != dashSwordDashEmoteIndex && emote != dashClubDashEmoteIndex)
                        allowMove = false;
                }
                else if (emote > 0 && !Parent.IsEmoting)
                {
                    allowMove = false;
                    switch (emote)
                    {
                        // A stab wind-up that has run out starts the combo. The fresh
                        // MeleeAttackInst is passed so that, with AnimSlot 0, MeleeAttackEnded
                        // takes the stage from emote.
                        case stabWindUpEmoteIndex:
                            MeleeAttackEnded(new MeleeAttackInst());
                            break;
                        // The switch to the dash emote happens here because only dash emotes allow
                        // movement at the top of the loop. The yield keeps the new emote from
                        // being checked again in the same tick.
                        case dashSwordWindUpEmoteIndex:
                            emote = dashSwordDashEmoteIndex;
                            Parent.Emote(new EmoteAnim(emote, 1));
                            yield return 1;
                            continue;
                        // If the dash animation runs out before the player is in reach, it is
                        // replayed so the dash goes on until the range check below cuts it.
                        case dashSwordDashEmoteIndex:
                            if (melee.MeleeAttack.Active)
                                continue;
                            Parent.Emote(new EmoteAnim(emote, emoteAnimSpeed));
                            continue;
                        case dashClubWindUpEmoteIndex:
                            emote = dashClubDashEmoteIndex;
                            Parent.Emote(new EmoteAnim(emote, tetsuboAnimSpeed));
                            yield return 1;
                            continue;
                        case dashClubDashEmoteIndex:
                            if (melee.MeleeAttack.Active)
                                continue;
                            Parent.Emote(new EmoteAnim(emote, emoteAnimSpeed));
                            continue;
                        // The counter swing that follows a hurt emote ends Benkei's hurt state
                        // here.
                        case airWindUpEmoteIndex:
                            hurt = false;
                            MeleeAttackEnded(new MeleeAttackInst());
                            break;
                        // Once the hurt emote ends, Benkei counters with the anti-air swing
                        // instead of resuming the chase.
                        case HurtEmoteIndex:
                            AntiAir();
                            yield return 1;
                            continue;
                        // Attack-stage emotes are advanced by MeleeAttackEnded, so a leftover
                        // index here is only cleared.
                        default:
                            emote = 0;
                            break;
                    }
                }

                if (melee != null)
                {
                    if (target != null && !melee.MeleeAttack.Active && !Parent.IsEmoting)
                    {
                        // X distance is compared with hurtbox edges divided by 16. Anti-air fires
                        // within 32/16 + 0.25 = 2.25, or 3.5 when the player is above. A dash
                        // fires from 72/16 + 4 = 8.5 if the last attack was not a dash. A stab
                        // fires within 72/16 + 1.75 = 6.25 against a grounded player. E.g. a
                        // grounded player 7 away matches nothing, so Benkei walks.
                        var targetDist = Math.Abs(target.X - Parent.X);

                        if (targetDist <= airHurtbox.Right / 16d + 0.25 ||
                            (targetDist <= airHurtbox.Right / 16d + 1.50 &&
                            IsTargetInAir(target)))
                        {
                            AntiAir();
                            allowMove = false;
                        }
                        else if (targetDist >= farStabHurtbox.Right / 16d + 4
                            && !wasLastAttackDash)
                        {
                            DashAttack(target);
                            allowMove = false;
                        }
                        else if (targetDist <= farStabHurtbox.Right / 16d + dashSwordSpeed && !IsTargetInAir(target))
                        {
                            StabAttack();
                            allowMove = false;
                        }
                    }
                    // Mid-dash, with an emote playing and no attack active, the dash is cut when
                    // the player enters the finishing swing's reach: 48/16 + 0.25 = 3.25 for the
                    // sword, 73/16 + 0.25 ≈ 4.81 for the club.
                    if (target != null && !melee.MeleeAttack.Active && Parent.IsEmoting)
                    {
                        var targetDist = Math.Abs(target.X - Parent.X);

                        if (Parent.EmoteIndex == dashSwordDashEmoteIndex &&
                            targetDist <= swordFarHurtbox.Right / 16d + 0.25)
                        {
                            // The empty EmoteAnim comes first because MeleeAttackEnded returns
                            // early while Parent.IsEmoting is true. Setting emote to the dash
                            // index makes the call start the high swing.
                            Parent.Emote(new EmoteAnim());
                            emote = dashSwordDashEmoteIndex;
                            MeleeAttackEnded(new MeleeAttackInst());
                        }
                        else if (Parent.EmoteIndex == dashClubDashEmoteIndex &&
                            targetDist <= tetsuboFarHurtbox.Right / 16d + 0.25)
                        {
                            Parent.Emote(new EmoteAnim());
                            emote = dashClubDashEmoteIndex;
                            MeleeAttackEnded(new MeleeAttackInst());
                        }
                    }

                    if (melee.MeleeAttack.Active)
                    {
                        allowMove = false;
                    }

                }

                // Walking clears hurt. Outside an emote it also resets the custom speed scalar to
                // 1, so a finished dash's speed is not carried into the chase.
                if (allowMove)
                {
                    hurt = false;
                    if (!Parent.IsEmoting)
                    {
                        Parent.SpeedScalar = new SpeedScalar(Parent.SpeedScalar.BaseScalar, 1);
                    }
                    chaseAI.Tick();
                }
                yield return 1;
            }
        }

        /// <summary>
        /// Returns 1 after Routine resets the scalar, and 1.75 or 1.2 while a dash set by
        /// DashAttack runs.
        /// </summary>
        public double GetAccelerationScalar()
        {
            return Parent.SpeedScalar.CustomScalar;
        }

        /// <summary>
        /// The air wind-up plays at double speed; when it ends, Routine passes it to
        /// MeleeAttackEnded.
        /// </summary>
        private void AntiAir()
        {
            emote = airWindUpEmoteIndex;
            Parent.Emote(new EmoteAnim(emote, 2));
        }

        /// <summary>
        /// Clearing wasLastAttackDash here is the only thing that permits a later dash.
        /// </summary>
        private void StabAttack()
        {
            emote = stabWindUpEmoteIndex;
            Parent.Emote(new EmoteAnim(emote, 1));
            wasLastAttackDash = false;
        }

        /// <summary>
        /// Y grows downward, so a player more than half a unit above Benkei counts as airborne. A
        /// null target counts as grounded.
        /// </summary>
        private bool IsTargetInAir(Entity target)
        {
            return target != null && target.Y < Parent.Y - 0.5;
        }

        /// <summary>
        /// Uses the club dash after a sword dash or against an airborne player, and the sword dash
        /// otherwise, so two sword dashes never come back to back. The speed scalar lasts until the
        /// dash's final stage or Routine resets it; the dash sound is pitched to 0.85 for the club.
        /// </summary>
        private void DashAttack(Entity target)
        {
            bool shouldAttackHigh;
            if (wasLastDashSword)
            {
                shouldAttackHigh = true;
            }
            else if (IsTargetInAir(target))
            {
                shouldAttackHigh = true;
            }
            else
            {
                shouldAttackHigh = false;
            }

            emote = shouldAttackHigh ? dashClubWindUpEmoteIndex : dashSwordWindUpEmoteIndex;
            double animSpeed = shouldAttackHigh ? tetsuboAnimSpeed : 1;
            Parent.SpeedScalar = new SpeedScalar(Parent.SpeedScalar.BaseScalar, shouldAttackHigh ? dashClubSpeed : dashSwordSpeed);
            Parent.Face(target);
            Parent.Emote(new EmoteAnim(emote, animSpeed));

            wasLastDashSword = !shouldAttackHigh;
            wasLastAttackDash = true;

            Audio.PlaySound(AssetType.SfxDash, 2, shouldAttackHigh ? tetsuboAnimSpeed : 1);
        }

        public void Hit()
        {
            // Cancels any attack and plays the hurt emote at 0.35 speed. lastHurtTime starts the
            // 1.25-second invulnerability. doDashAttack makes the next finished stab combo end in
            // a dash.
            emote = HurtEmoteIndex;
            if (melee != null)
            {
                MeleeBase.CancelMeleeAttack(melee);
            }
            Parent.Emote(new EmoteAnim(emote, 0.35));
            hurt = true;
            doDashAttack = true;
            lastHurtTime = Time.Game;

            Entity target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);
            Parent.Face(target);
        }

        /// <summary>
        /// Each call plays one combo stage: it picks the hitbox, whether to turn toward the player,
        /// a lunge scalar and a sound, then starts an attack with slot spriteEmote + 1. When that
        /// attack ends with that AnimSlot, the next case runs: stab 1, 2, 3 and ends at 4; air 13,
        /// 14 and ends at 15; sword 6, 7 and ends at 8; club 10, 11 and ends at 12.
        /// </summary>
        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
            if (melee == null || Parent.IsEmoting)
                return;

            bool resetAnim = true;
            double accelScalar = -1;

            // A zero AnimSlot makes the stage come from the pending emote, which is then cleared.
            int spriteEmote = attack.AnimSlot;
            if (spriteEmote == 0)
            {
                spriteEmote = emote;
                emote = 0;
            }

            var hurtbox = stabHurtbox;
            double soundScalar = 1;

            var target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);
            var alertEnemies = false;
            // A Kiri target in full stealth keeps the second air swing from turning Benkei toward
            // it.
            var kiri = target as Kiri;
            if (kiri != null && kiri.FullStealth)
            {
                alertEnemies = true;
            }

            switch (spriteEmote)
            {
                case stabWindUpEmoteIndex:
                    accelScalar = 1;
                    resetAnim = false;
                    hurtbox = stabHurtbox;
                    Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(1, 0.1));
                    break;
                case stabAttack1EmoteIndex:
                    accelScalar = emoteAnimSpeed;
                    hurtbox = stabHurtbox;
                    Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(tetsuboAnimSpeed, 0.1));
                    break;
                case stabAttack2EmoteIndex:
                    accelScalar = 1.3;
                    hurtbox = farStabHurtbox;
                    Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(0.7, 0.1));
                    break;
                // The stab combo ends here without starting an attack; a hit taken earlier turns
                // into an immediate dash.
                case stabAttack3EmoteIndex:
                    emote = 0;
                    if (doDashAttack)
                    {
                        doDashAttack = false;
                        DashAttack(target);
                    }
                    return;
                case airWindUpEmoteIndex:
                    accelScalar = 0.7;
                    resetAnim = false;
                    hurtbox = airHurtbox;
                    Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(1, 0.2));
                    break;
                case airAttack1EmoteIndex:
                    accelScalar = 1;
                    hurtbox = airHurtbox;
                    resetAnim = !alertEnemies;
                    Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(1, 0.2));
                    break;
                case airAttack2EmoteIndex:
                    emote = 0;
                    return;
                case dashSwordDashEmoteIndex:
                    resetAnim = false;
                    hurtbox = swordHighHurtbox;
                    Audio.PlaySound(AssetType.SfxMelee, 2, tetsuboAnimSpeed);
                    break;
                case dashSwordAttackHighEmoteIndex:
                    resetAnim = false;
                    hurtbox = swordFarHurtbox;
                    Audio.PlaySound(AssetType.SfxSlam, 2, tetsuboAnimSpeed);
                    Audio.PlaySound(AssetType.SfxThunk);
                    break;
                // Final dash stages start no attack and put the speed scalar back to 1.
                case dashSwordAttackFarEmoteIndex:
                    emote = 0;
                    Parent.SpeedScalar = new SpeedScalar(Parent.SpeedScalar.BaseScalar, 1);
                    return;
                case dashClubDashEmoteIndex:
                    resetAnim = false;
                    hurtbox = tetsuboHighHurtbox;
                    soundScalar = tetsuboAnimSpeed;
                    Audio.PlaySound(AssetType.SfxThrow, 2, 0.6);
                    break;
                case dashClubAttackHighEmoteIndex:
                    resetAnim = false;
                    hurtbox = tetsuboFarHurtbox;
                    soundScalar = tetsuboAnimSpeed;
                    Audio.PlaySound(AssetType.SfxSlam, 2, 0.6);
                    Audio.PlaySound(AssetType.SfxRockSmash, 2);
                    break;
                case dashClubAttackFarEmoteIndex:
                    emote = 0;
                    Parent.SpeedScalar = new SpeedScalar(Parent.SpeedScalar.BaseScalar, 1);
                    return;
            }

            if (resetAnim)
                Parent.Face(target);

            MeleeBase.Melee(melee, hurtbox, 0, MeleeAttackFlags.None, spriteEmote + 1, soundScalar);

            // A non-negative scalar gives a lunge at that fraction of maximum acceleration,
            // negated when Parent.Mirror is set.
            if (accelScalar >= 0)
            {
                Parent.SpeedX = Physics.GetMaxAccel(Parent, accelScalar);
                if (Parent.Mirror)
                    Parent.SpeedX *= -1;
            }

        }
    }
}
