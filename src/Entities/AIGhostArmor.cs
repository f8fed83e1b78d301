/*
 * Drives an armored enemy that swings a three-hit combo at close range, is killable for one emote,
 * then hops back to one of two reset points. Depending on pattern, it also leaps above the player
 * and drops in a stomp. Routine runs each tick and advances emote-driven stages. PhysicsTick moves
 * the body along scripted jump arcs with collision and physics off. MeleeAttackEnded chains the
 * swings by giving each attack the next stage index as its slot. The emote, jumping,
 * isJumpAttacking, hasRegularAttacked and doJumpTime fields are shared by all three and decide
 * which one acts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using RalsaFen;
using RalsaFen.Sprites;
using Franca.Easing;

namespace RalsaFen.Entities
{
    public class AIGhostArmor : BaseAI
    {

        /// <summary>
        /// ResetXLeft defaults to this many units left of ResetXRight.
        /// </summary>
        public const int resetRightToLeftDist = 18;

        public const int HurtEmoteIndex = 16;

        private const double vulnEmoteAnimSpeed = 1.15;
        private const double emoteAnimSpeed = 1.15;

        private const int windUpEmoteIndex = 1;
        private const int attack1EmoteIndex = 2;
        private const int attack2EmoteIndex = 3;
        private const int attack3EmoteIndex = 4;
        /// <summary>
        /// After the last swing, the vuln emote (killable) is followed by the invuln emote and then
        /// a reset jump; the drop stomp uses the same pair at 10 and 11.
        /// </summary>
        private const int vulnEmoteIndex = 5;
        private const int invulnEmoteIndex = 6;

        private const int dropWindUpEmoteIndex = 7;
        private const int dropEmoteIndex = 8;
        private const int dropAttackIndex = 9;
        private const int dropVulnEmoteIndex = 10;
        private const int dropInvulnEmoteIndex = 11;

        /// <summary>
        /// The jump attack climbs 6 units in 0.5 seconds with the gravity scalar set to 1.33;
        /// landing restores the saved scalar.
        /// </summary>
        private const int jumpAttackHeight = 6;
        private const double jumpAttackSeconds = 0.5d;
        private const double jumpAttackGravScalar = 1.33;

        private AIChase chaseAI;
        private IMeleeAttacker melee;
        private int emote;
        private RNG random;

        public double ResetXRight;
        public double ResetXLeft;

        /// <summary>
        /// State of the scripted jump, which PhysicsTick interpolates from jumpStartTime over
        /// jumpDuration.
        /// </summary>
        private bool jumping;
        private double jumpFromX;
        private double jumpToX;
        private double jumpBaseY;
        private double jumpHeight;
        private TimeSpan jumpStartTime;
        private TimeSpan jumpDuration;
        private bool jumpIsAttack;
        private bool isJumpAttacking;
        private double jumpAttackSavedGravScalar;
        /// <summary>
        /// Set when a close swing begins; the next reset landing then leads to a jump attack
        /// (patterns below 3) or schedules one.
        /// </summary>
        private bool hasRegularAttacked;

        /// <summary>
        /// Pattern 1 never jump-attacks. Other patterns below 3 jump-attack right after a reset
        /// landing that followed a swing. Patterns 3 and up use the random doJumpTime, where Zero
        /// means nothing is scheduled and a non-zero value holds back close swings.
        /// </summary>
        private int pattern;
        private TimeSpan doJumpTime;

        private Rectangle hurtbox = new Rectangle(0, 2, 48, 15);
        private Rectangle dropHurtbox = new Rectangle(-24, 0, 48, 16);

        /// <summary>
        /// ResetXRight defaults to spawn X + 2 and ResetXLeft to 18 less, e.g. spawn 30 gives 32
        /// and 14. The RNG seed mixes the entity's fixed hash with the game file hash, so jump
        /// timings repeat for the same entity and game file.
        /// </summary>
        public AIGhostArmor(Entity parent, int resetXRight = -1, int resetXLeft = -1, int pattern = 0)
            : base(parent)
        {
            chaseAI = new AIChase(Parent, 200000, AssetType.None, 0, false);
            chaseAI.Jump = false;
            melee = parent as IMeleeAttacker;
            this.pattern = pattern;
            ResetXRight = resetXRight < 0 ? parent.X + 2 : resetXRight;
            ResetXLeft = resetXLeft < 0 ? ResetXRight - resetRightToLeftDist : resetXLeft;
            random = new RNG(parent.FixedRngHash ^ Core.GameState.GameFileHash);
        }

        /// <summary>
        /// Returns a moment 0.25 to 1.75 seconds from now.
        /// </summary>
        private TimeSpan RandomJumpTime()
        {
            return Time.Game + TimeSpan.FromSeconds(0.25 + random.NextDouble() * 1.5);
        }

        protected override IEnumerable<int> Routine()
        {
            // Patterns 3 and up start with a jump already scheduled.
            if (pattern >= 3)
                doJumpTime = RandomJumpTime();
            while (true)
            {
                // During a scripted jump PhysicsTick owns the position, so Routine only waits.
                if (jumping)
                {
                    yield return 1;
                    continue;
                }

                Entity target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);

                bool allowMove = true;

                if (Parent.IsEmoting)
                {
                    allowMove = false;
                }
                else if (emote > 0 && !Parent.IsEmoting)
                {
                    allowMove = false;
                    switch (emote)
                    {
                        case windUpEmoteIndex:
                            MeleeAttackEnded(new MeleeAttackInst());
                            break;
                        // The killable window ends here: the armor enters the invuln emote and
                        // CanBeKilled goes off.
                        case vulnEmoteIndex:
                            emote = invulnEmoteIndex;
                            Parent.Emote(new EmoteAnim(emote, vulnEmoteAnimSpeed));
                            Parent.CanBeKilled = false;
                            break;
                        // After invuln or hurt, the armor hops back to a reset point. JumpReset
                        // does nothing while airborne, so this case repeats each tick until the
                        // jump starts and clears emote.
                        case invulnEmoteIndex:
                        case HurtEmoteIndex:
                            JumpReset();
                            yield return 1;
                            continue;
                        // The drop begins at the top of the attack jump: collision and physics
                        // return, and a small downward SpeedY scaled by the gravity scalar starts
                        // the fall.
                        case dropWindUpEmoteIndex:
                            emote = dropEmoteIndex;
                            Parent.Emote(new EmoteAnim(emote, vulnEmoteAnimSpeed));
                            Parent.CanCollide = true;
                            Parent.ApplyPhysics = true;
                            Parent.SpeedY = 0.2645 * Parent.GravityScalar / 4;
                            yield return 1;
                            continue;
                        // Replays the drop emote while still falling; PhysicsTick handles the
                        // landing and clears emote.
                        case dropEmoteIndex:
                            if (!Parent.OnGround && isJumpAttacking)
                            {
                                Parent.Emote(new EmoteAnim(emote, vulnEmoteAnimSpeed));
                            }
                            yield return 1;
                            continue;
                        case dropVulnEmoteIndex:
                            emote = dropInvulnEmoteIndex;
                            Parent.Emote(new EmoteAnim(emote, vulnEmoteAnimSpeed));
                            Parent.CanBeKilled = false;
                            break;
                        default:
                            emote = 0;
                            break;
                    }
                }

                if (melee != null)
                {
                    // A close swing starts within 4.25 units only while no jump is scheduled, so
                    // with pattern 3 or more a scheduled jump attack must land before the next
                    // swing.
                    if (target != null && !melee.MeleeAttack.Active 
                        && !Parent.IsEmoting && !jumping && doJumpTime == TimeSpan.Zero && Math.Abs(target.X - Parent.X) <= 4.25)
                    {
                        emote = windUpEmoteIndex;
                        Parent.Emote(new EmoteAnim(emote));
                        allowMove = false;
                        hasRegularAttacked = true;
                    }

                    if (melee.MeleeAttack.Active)
                    {
                        allowMove = false;
                    }

                }

                if (isJumpAttacking)
                {
                    allowMove = false;
                }

                if (allowMove)
                {
                    chaseAI.Tick();
                }

                yield return 1;
            }
        }

        public override void PhysicsTick(TimeSpan elapsed)
        {
            if (jumping)
            {
                // X moves linearly from jumpFromX to jumpToX. A tiny signed SpeedY, negative
                // rising and positive falling, is set beside the Y written directly.
                var lerp = Calc.Alpha(Time.Game - jumpStartTime, jumpDuration, true);
                var full = lerp >= 1;
                Parent.X = Calc.Lerp(jumpFromX, jumpToX, lerp);
                if (!jumpIsAttack)
                {
                    // A reset jump rises with sine ease-out over the first half and falls with
                    // ease-in over the second. E.g. alpha 0.75 gives fall progress (0.75 - 0.5) *
                    // 2 = 0.5.
                    if (lerp < 0.5) //jumping up
                    {
                        lerp *= 2;
                        Parent.Y = jumpBaseY - SineEase.Out.Ease(lerp) * jumpHeight;
                        Parent.SpeedY = -0.00001d;
                        Parent.Jumping = true;
                    }
                    else //falling down
                    {
                        lerp = (lerp - 0.5) * 2;
                        Parent.Y = jumpBaseY - jumpHeight + SineEase.In.Ease(lerp) * jumpHeight;
                        Parent.SpeedY = 0.00001d;
                        Parent.Jumping = true;
                    }
                }
                else
                {
                    // An attack jump only rises, ending jumpHeight above the start over the
                    // player's X.
                    Parent.Y = jumpBaseY - SineEase.Out.Ease(lerp) * jumpHeight;
                    Parent.SpeedY = -0.00001d;
                    Parent.Jumping = true;
                }

                if (full)
                {
                    jumping = false;
                    if (!jumpIsAttack)
                    {
                        Parent.CanCollide = true;
                        Parent.ApplyPhysics = true;
                        Parent.Jumping = false;
                        Parent.Ground(true);
                        // A reset landing after a swing leads to an immediate jump attack (pattern
                        // below 3) or a newly scheduled one.
                        if (hasRegularAttacked)
                        {
                            if (pattern < 3)
                                JumpAttack();
                            else
                                doJumpTime = RandomJumpTime();
                        }
                    }
                    else
                    {
                        // At the top of an attack jump the drop wind-up plays; Routine starts the
                        // fall when it ends.
                        emote = dropWindUpEmoteIndex;
                        Parent.Emote(new EmoteAnim(emote, vulnEmoteAnimSpeed));
                        Audio.PlaySound(AssetType.SfxDiveKick, 2, Player.GetRandomPitch(1.5, 0.2));
                    }
                }
            }
            else if (isJumpAttacking && Parent.OnGround)
            {
                // Landing from the drop ends the jump attack, restores gravity and clears
                // doJumpTime. It then starts the stomp with dropAttackIndex as its slot, which
                // MeleeAttackEnded turns into the drop vuln window.
                isJumpAttacking = false;
                doJumpTime = TimeSpan.Zero;
                emote = 0;
                Parent.Emote(new EmoteAnim());
                Parent.Ground(true);
                Parent.GravityScalar = jumpAttackSavedGravScalar;
                if (melee != null)
                {
                    MeleeBase.Melee(melee, dropHurtbox, 0, MeleeAttackFlags.None, dropAttackIndex, 1);
                }         
            }
            else if (Parent.OnGround && !Parent.IsEmoting && !melee.MeleeAttack.Active && pattern >= 3
                && doJumpTime > TimeSpan.Zero && Time.Game >= doJumpTime)
            {
                // Pattern 3 and up launches the scheduled jump attack once grounded, idle and past
                // doJumpTime.
                JumpAttack();
            }
        }

        /// <summary>
        /// Does nothing while jumping, airborne or attacking. Pattern 1 only clears the flags, so
        /// it never leaps. Otherwise gravity is saved and raised, and an attack jump toward the
        /// nearest player's X begins.
        /// </summary>
        private void JumpAttack()
        {
            if (jumping || !Parent.OnGround || (melee != null && melee.MeleeAttack.Active))
                return;
            doJumpTime = TimeSpan.Zero;
            if (pattern == 1)
            {
                isJumpAttacking = false;
                hasRegularAttacked = false;
                return;
            }
            Entity target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);
            if (target == null)
                return;
            jumpAttackSavedGravScalar = Parent.GravityScalar;
            Parent.GravityScalar = jumpAttackGravScalar;
            isJumpAttacking = true;
            hasRegularAttacked = false;
            Parent.SpeedX = 0;
            Jump(true, target.X, jumpAttackHeight, target.X > Parent.X ? Direction.Right : Direction.Left, TimeSpan.FromSeconds(jumpAttackSeconds));
        }

        /// <summary>
        /// Jumps to whichever reset point is farther from the player; with no player both distances
        /// are 0 and ResetXRight is chosen. Height is dist/3, at least 1, and duration is min(dist,
        /// 0.25) + dist/25 seconds. E.g. 9 units away gives height 3 and 0.25 + 0.36 = 0.61 s; at
        /// the point already, duration is 0, which Jump raises.
        /// </summary>
        private void JumpReset()
        {
            if (jumping || !Parent.OnGround)
                return;
            Entity target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);
            double distLeft = Math.Abs(Parent.X - ResetXLeft);
            double distRight = Math.Abs(Parent.X - ResetXRight);
            double dist;
            double resetX;
            Direction dir;
            double targetDistLeft = 0;
            double targetDistRight = 0;
            if (target != null)
            {
                targetDistLeft = Math.Abs(target.X - ResetXLeft);
                targetDistRight = Math.Abs(target.X - ResetXRight);
            }
            if (targetDistLeft > targetDistRight)
            {
                dist = distLeft;
                resetX = ResetXLeft;
                dir = Direction.Right;
            }
            else
            {
                dist = distRight;
                resetX = ResetXRight;
                dir = Direction.Left;
            }
            Jump(false, resetX, Math.Max(dist / 3d, 1), dir, TimeSpan.FromSeconds(Math.Min(dist, 0.25)) + TimeSpan.FromSeconds(dist).Divide(25));
        }

        /// <summary>
        /// A zero duration becomes one 60th of a second. Collision and physics are switched off, so
        /// only PhysicsTick moves the body until it lands.
        /// </summary>
        private void Jump(bool isAttack, double toX, double height, Direction face, TimeSpan duration)
        {
            if (duration == TimeSpan.Zero)
                duration = TimeSpan.FromSeconds(1d / 60);
            emote = 0;
            Parent.StopEmoting();
            if (melee != null)
            {
                MeleeBase.CancelMeleeAttack(melee);
            }
            if (face != Direction.None)
                Parent.Face(face);
            jumping = true;
            jumpFromX = Parent.X;
            jumpToX = toX;
            jumpStartTime = Time.Game;
            jumpDuration = duration;
            jumpHeight = height;
            jumpBaseY = Parent.Y;
            jumpIsAttack = isAttack;
            Parent.CanCollide = false;
            Parent.ApplyPhysics = false;
            Parent.Ground(false);
            Audio.PlaySound(AssetType.SfxJump, 1, 0.7);
        }

        /// <summary>
        /// The hurt emote leaves the armor unkillable; when it ends, Routine starts a reset jump.
        /// </summary>
        public void Hit()
        {
            emote = HurtEmoteIndex;
            if (melee != null)
            {
                MeleeBase.CancelMeleeAttack(melee);
            }
            Parent.Emote(new EmoteAnim(emote));
            Parent.CanBeKilled = false;
        }

        /// <summary>
        /// Stage 1 (wind-up) starts slot 2, 2 starts 3 and 3 starts 4, with lunge scalars 1, 1.15
        /// and 1.3; only the wind-up keeps the current facing. Stage 4 and the drop stomp open the
        /// killable windows instead of attacking.
        /// </summary>
        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
            if (melee == null || Parent.IsEmoting)
                return;

            bool resetAnim = true;
            double accelScalar = -1;

            int spriteEmote = attack.AnimSlot;
            if (spriteEmote == 0)
            {
                spriteEmote = emote;
                emote = 0;
            }

            //add +1 to frame at the end if this changes
            switch (spriteEmote)
            {
                //swing
                case windUpEmoteIndex:
                    accelScalar = 1;
                    resetAnim = false;
                    break;
                case attack1EmoteIndex:
                    accelScalar = emoteAnimSpeed;
                    break;
                case attack2EmoteIndex:
                    accelScalar = 1.3;
                    break;
                case attack3EmoteIndex:
                    // CanBeKilled is turned on here and for the drop stomp, and off again by the
                    // invuln follow-up emotes and by Hit.
                    emote = vulnEmoteIndex;
                    Parent.Emote(new EmoteAnim(emote, vulnEmoteAnimSpeed));
                    Parent.CanBeKilled = true;
                    return;
                case dropAttackIndex:
                    emote = dropVulnEmoteIndex;
                    Parent.Emote(new EmoteAnim(emote, vulnEmoteAnimSpeed));
                    Parent.CanBeKilled = true;
                    return;
            }

            Entity target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);
            if (resetAnim)
                Parent.Face(target);

            // Pitch by next slot: 2 → 1.15, 3 → 1, 4 → 0.85.
            double soundPitch = vulnEmoteAnimSpeed;
            switch (spriteEmote + 1)
            {
                case attack1EmoteIndex:
                    break;
                case attack2EmoteIndex:
                    soundPitch = 1;
                    break;
                case attack3EmoteIndex:
                    soundPitch = 0.85;
                    break;
            }

            Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(soundPitch, 0.1));

            MeleeBase.Melee(melee, hurtbox, 0, MeleeAttackFlags.None, spriteEmote + 1);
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
