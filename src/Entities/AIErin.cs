/*
 * Drives a boss enemy as one iterator-based state machine: Routine loops over a Stage value and
 * yields inside each stage's timed loops, while OnTakeDamage, called from outside, rewrites the
 * same stage field to Interrupt. Each interruptible loop rechecks stage after every yield. On a
 * change it runs a cleanup lambda that chooses what follows the counter-attack. The normal cycle
 * is a shot, then either a dash or, from encounter index 3, an aimed eight-way ultimate, then a
 * pause and a jump back to a side position. IsInvulnerable reads the same stage together with
 * resetInvulnerable.
 */
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities {
    public class AIErin : BaseAI {
        /// <summary>
        /// Phases of Routine. Pause, Interrupt, Counter and Reset are transitions around the three
        /// attack phases Shoot, Dash and Ultimate.
        /// </summary>
        private enum Stage {
            Shoot,
            Dash,
            Ultimate,
            Reset,
            Pause,
            Interrupt,
            Counter
        }
        /// <summary>
        /// State of the current Pause stage. Time counts up toward Duration, and then Routine moves
        /// to NextStage. If stage changes during the pause, InterruptedStage becomes the stage the
        /// Interrupt phase resumes into.
        /// </summary>
        private struct PauseInfo {
            public TimeSpan Time;
            public TimeSpan Duration;
            public Stage NextStage;
            public Stage InterruptedStage;
        }

        /// <summary>
        /// GetResetPositions also uses this as the horizontal inset of the fallback reset positions
        /// from each map edge.
        /// </summary>
        private const double shootArrowBaseHeight = 3.5;
        private const double postDashPauseSeconds = 1.5;
        private const double postDashSpeedScalar = 0.25;
        /// <summary>
        /// The dash keeps running toward the player until the horizontal gap is below this many
        /// units.
        /// </summary>
        private const double dashSrkDistance = 5;
        private const double postSrkSpeedScalar = 0.5;
        private const double postDiveSpeedScalar = 0.5;
        private const double ultSpeed = 0.25;
        private const double postUltPauseSeconds = 1.5;
        private const double preUltPauseSeconds = 1;
        private const double inaccuracy = 0.5;
        private static readonly TimeSpan shootAimDuration = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Jump time per map unit travelled, so a 10-unit jump takes 10/32 s, about 0.31 s.
        /// </summary>
        private static readonly TimeSpan resetJumpUnitDuration = TimeSpan.FromSeconds(1.0 / 32.0);
        private static readonly TimeSpan ultAimDuration = TimeSpan.FromSeconds(1.5);

        /// <summary>
        /// Shared between Routine and OnTakeDamage. OnTakeDamage can set it to Interrupt, and the
        /// running stage loop sees this after its next yield.
        /// </summary>
        private Stage stage;
        private Random random;
        private Arrow arrow;
        /// <summary>
        /// Only read in the Reset stage. Counter sets it before a reset, or the first hit taken
        /// during a reset sets it. It is cleared when the reset jump ends.
        /// </summary>
        private bool resetInvulnerable;
        /// <summary>
        /// Gates the move set: 1 or more adds the Shoryuken against an airborne player, 2 or more
        /// adds the dive kick after it, and 3 or more enables the ultimate.
        /// </summary>
        private int encounterIndex;
        /// <summary>
        /// Whether the next completed shot leads into the ultimate instead of a dash. It is cleared
        /// when the ultimate starts and re-armed after a dash.
        /// </summary>
        private bool doUlt;

        public AIErin(Erin parent, int encounterIndex) : base(parent) {
            this.encounterIndex = encounterIndex;
            // Only AIArcher.Shoot consumes this generator here.
            random = new Franca.RNG(Core.GetPseudoRandomGameSeed());
        }

        public void OnParentUpdate() {
        }

        /// <summary>
        /// Starts with a half-second pause that leads into Shoot; a hit during it goes to Counter.
        /// </summary>
        protected override IEnumerable<int> Routine() {
            doUlt = encounterIndex >= 3;
            stage = Stage.Pause;
            RalsaFen.Entities.Erin friend = (RalsaFen.Entities.Erin)Parent;
            var pause = new PauseInfo {
                Duration = TimeSpan.FromSeconds(0.5),
                InterruptedStage = Stage.Counter,
                NextStage = Stage.Shoot
            };
            // interruptStage is where the Interrupt stage goes once the hurt emote finishes.
            // counterStage is where Reset goes after its jump.
            var interruptStage = Stage.Shoot;
            var counterStage = Stage.Shoot;

            // Each interrupt lambda stops any emote except emote 2, which OnTakeDamage starts and
            // the Interrupt stage waits on. An interrupted shot still lets the attack it would
            // have led into run after the counter.
            Action interruptShoot = () => {
                if (Parent.IsEmoting && Parent.EmoteIndex != 2)
                    Parent.Emote(default);
                interruptStage = Stage.Counter;
                counterStage = doUlt ? Stage.Ultimate : Stage.Dash;
            };
            // A hit during the dash cancels the forced attack, stops horizontal motion, sends the
            // next reset into Shoot and re-arms the ultimate.
            Action interruptDash = () => {
                if (Parent.IsEmoting && Parent.EmoteIndex != 2)
                    Parent.Emote(default);
                interruptStage = Stage.Counter;
                counterStage = Stage.Shoot;
                doUlt = encounterIndex >= 3;
                friend.ForceAttack(KiriAttacks.Instance.None, true);
                friend.SpeedX = 0;
            };
            // Clears the aiming arrows shown during the ultimate as well as the attack and speed.
            // doUlt stays false, so the next shot leads to a dash.
            Action interruptUlt = () => {
                if (Parent.IsEmoting && Parent.EmoteIndex != 2)
                    Parent.Emote(default);
                interruptStage = Stage.Counter;
                counterStage = Stage.Shoot;
                friend.ForceAttack(KiriAttacks.Instance.None, true);
                friend.SpeedX = 0;
                friend.UltArrows = AggregateMovement.None;
            };

            while (true) {
                switch (stage) {

                    case Stage.Pause:
                        // DoPause resets Time, and the check after each yield catches a hit that
                        // arrived while suspended. For example, the pause after a shot with doUlt
                        // set has InterruptedStage Ultimate, so a hit there goes to Interrupt and
                        // then straight to Ultimate with no counter.
                        while (pause.Time < pause.Duration) {
                            pause.Time += Time.GameElapsed;
                            yield return 1;
                            if (stage != Stage.Pause) {
                                interruptStage = pause.InterruptedStage;
                                break;
                            }
                        }
                        // Advances only when the pause ran out; after an interruption, stage
                        // already holds Interrupt.
                        if (stage == Stage.Pause)
                            stage = pause.NextStage;
                        continue;

                    case Stage.Interrupt:
                        // Waits out the hurt emote (index 2) that OnTakeDamage started.
                        while (Parent.IsEmoting && Parent.EmoteIndex == 2)
                            yield return 1;
                        // Falls back to Shoot when interruptStage is itself Interrupt, because
                        // that value would otherwise never leave this stage.
                        stage = interruptStage == Stage.Interrupt ? Stage.Shoot : interruptStage;
                        continue;

                    case Stage.Shoot:
                        // Shows the aim pose for half a second, then the release pose.
                        Parent.Emote(new RalsaFen.Sprites.EmoteAnim(1, 0));
                        var shootTime = TimeSpan.Zero;
                        while (shootTime < shootAimDuration) {
                            shootTime += Time.GameElapsed;
                            yield return 1;
                            if (stage != Stage.Shoot) {
                                interruptShoot();
                                goto shootInterrupted;
                            }
                        }

                        Parent.Emote(new RalsaFen.Sprites.EmoteAnim(1, 1));
                        // The arrow is kept in a field so that an interruption while the release
                        // animation is still on frame 0 can mark it dead. Once the frame advances,
                        // FinishShot completes it and the shot can no longer be cancelled.
                        AIArcher.Shoot(Parent, random, inaccuracy, shootArrowBaseHeight, ref arrow);
                        while (Parent.IsEmoting) {
                            if (Parent.AnimFrame == 0) {
                                yield return 1;
                                if (stage != Stage.Shoot) {
                                    arrow.Dead = true;
                                    interruptShoot();
                                    goto shootInterrupted;
                                }
                            } else {
                                AIArcher.FinishShot(ref arrow);
                                break;
                            }
                        }
                        // Waits for the rest of the release animation, and can still be
                        // interrupted.
                        while (Parent.IsEmoting) {
                            yield return 1;
                            if (stage != Stage.Shoot) {
                                interruptShoot();
                                goto shootInterrupted;
                            }
                        }
                        // The ultimate gets a one-second lead-in pause, and a hit during that
                        // pause still leads to Ultimate.
                        if (doUlt) {
                            DoPause(TimeSpan.FromSeconds(1), Stage.Ultimate, Stage.Ultimate, ref stage, ref pause);
                        } else {
                            stage = Stage.Dash;
                        }
                        continue;
                    shootInterrupted:
                        continue;

                    case Stage.Dash:
                        Parent.GravityScalar = 1;
                        // The target is picked once per dash; only its position is re-read while
                        // running.
                        Entity player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
                        Parent.Face(player);
                        // Runs toward the player at forced maximum speed until within
                        // dashSrkDistance horizontally, with no time limit.
                        while (Math.Abs(player.X - Parent.X) >= dashSrkDistance) {
                            if (player.X < Parent.X) {
                                Parent.Move(InputDirection.Left);
                            } else if (player.X > Parent.X) {
                                Parent.Move(InputDirection.Right);
                            }
                            Parent.Run();
                            friend.ForceMaxKiSpeed(false);
                            yield return 1;
                            if (stage != Stage.Dash) {
                                interruptDash();
                                goto dashInterrupted;
                            }
                        }
                        // The Shoryuken branch needs an airborne player and encounter index 1 or
                        // more. Otherwise the dash ends in the follow-up attack.
                        if (!player.OnGround && encounterIndex >= 1) {
                            var srk = KiriAttacks.Instance.Shoryuken;
                            friend.ForceAttack(srk, true);
                            while (friend.SpecialState == srk) {
                                yield return 1;
                                if (stage != Stage.Dash) {
                                    interruptDash();
                                    goto dashInterrupted;
                                }
                            }
                            // Each ending scales down leftover horizontal speed: by 0.5 after the
                            // Shoryuken and again after the dive, and by 0.25 after the follow-up.
                            Parent.SpeedX *= postSrkSpeedScalar;
                            // From encounter index 2, turns back toward the player and chains a
                            // dive kick.
                            if (encounterIndex >= 2) {
                                friend.Face(player);
                                var dive = KiriAttacks.Instance.DiveKick;
                                friend.ForceAttack(dive, true);
                                while (friend.SpecialState == dive) {
                                    yield return 1;
                                    if (stage != Stage.Dash) {
                                        interruptDash();
                                        goto dashInterrupted;
                                    }
                                }
                                Parent.SpeedX *= postDiveSpeedScalar;
                            }
                        } else {
                            var newAttack = KiriAttacks.Instance.FollowUp;
                            friend.ForceAttack(newAttack, true);
                            while (friend.SpecialState == newAttack) {
                                yield return 1;
                                if (stage != Stage.Dash) {
                                    interruptDash();
                                    goto dashInterrupted;
                                }
                            }
                            Parent.SpeedX *= postDashSpeedScalar;
                        }
                        // Re-arms the ultimate, so from encounter 3 on, shots alternate between
                        // leading into the ultimate and leading into a dash.
                        doUlt = encounterIndex >= 3;
                        // Schedules a 1.5 s pause and then a reset jump; a hit during the pause
                        // leads to Counter.
                        DoPause(TimeSpan.FromSeconds(postDashPauseSeconds), Stage.Counter, Stage.Reset, ref stage, ref pause);
                        continue;
                    dashInterrupted:
                        continue;

                    case Stage.Ultimate:
                        // Cleared right away so the next shot dashes, even if this ultimate is
                        // interrupted.
                        doUlt = false;
                        player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
                        Parent.Face(player);

                        var marker = RalsaFen.Scenes.Character.GetEntity("ultimateatk marker");
                        // Without the marker, the jump targets height 6.
                        double ultMapY = marker == null ? 6 : marker.Y;
                        Parent.Face(marker);

                        // The jump moves 4 units horizontally in the direction faced toward the
                        // marker, and vertically to the marker's height.
                        Franca.Vector2 jumpFrom = Parent.Position, jumpTo = new Franca.Vector2(Parent.X + (Parent.Mirror ? -4 : 4), ultMapY);
                        var waitTime = TimeSpan.Zero;
                        // Duration depends only on vertical distance: rising 8 units takes 8/32 =
                        // 0.25 s. If the start is already at that height, the duration is zero.
                        TimeSpan jumpDuration = resetJumpUnitDuration.Multiply(Math.Abs(jumpFrom.Y - jumpTo.Y));
                        // Gravity is switched off on every step while the position is
                        // interpolated. The vertical ease is SineEase.Out when jumpFrom.Y exceeds
                        // jumpTo.Y and SineEase.In otherwise. The loop ends on reaching the target
                        // or once alpha reaches 1 after a yield.
                        while (Parent.Position != jumpTo) {
                            waitTime += Time.GameElapsed;
                            double alpha = Franca.Calc.Alpha(waitTime, jumpDuration);
                            Parent.Ground(false);
                            Parent.GravityScalar = 0;
                            Parent.Jumping = true;
                            Parent.X = Franca.Calc.Lerp(jumpFrom.X, jumpTo.X, alpha);
                            Parent.Y = Franca.Calc.Lerp(jumpFrom.Y, jumpTo.Y, (jumpFrom.Y > jumpTo.Y ? Franca.Easing.SineEase.Out : Franca.Easing.SineEase.In).Ease(alpha));
                            yield return 1;

                            if (stage != Stage.Ultimate) {
                                interruptUlt();
                                goto ultInterrupted;
                            }
                            if (alpha >= 1) break;

                        }

                        var followUp = KiriAttacks.Instance.FollowUp;
                        friend.ForceAttack(followUp, true);
                        while (friend.SpecialState == followUp) {
                            yield return 1;
                            if (stage != Stage.Ultimate) {
                                interruptUlt();
                                goto ultInterrupted;
                            }
                        }

                        // Cuts horizontal speed to a twelfth and gravity to a twentieth while
                        // aiming. Both are restored before the eight-way attack.
                        Parent.SpeedScalar = new SpeedScalar(1 / 12.0, 1);
                        Parent.GravityScalar = 1 / 20.0;

                        Parent.Emote(new RalsaFen.Sprites.EmoteAnim(11, ultSpeed, false, true));
                        var ultAimTime = TimeSpan.Zero;
                        // For 1.5 s the arrows show the direction the attack will take, wobbling
                        // around the true direction.
                        while (ultAimTime <= ultAimDuration) {
                            ultAimTime += Time.GameElapsed;
                            Parent.Face(player);
                            double alpha = Franca.Calc.Alpha(ultAimTime, ultAimDuration);
                            double eased = Franca.Easing.SineEase.Out.Ease(alpha);
                            Franca.Vector2 toPlayer = player.Position - Parent.Position;
                            // The direction to the player is rotated by sin(t · 2π · 2) · π/2 · (1
                            // − eased). This wobbles up to a quarter turn either way and shrinks
                            // to nothing as eased reaches 1. At t = 0.125 s the sine is 1, so the
                            // offset is π/2 · (1 − eased). The octant of the rotated vector sets
                            // the arrows, and an unlisted octant shows none.
                            switch (Entity.GetOctant(Franca.VectorMath.RotateVector(toPlayer.Normalize(), Math.Sin(ultAimTime.TotalSeconds * (float)(2 * Math.PI) * 2) * (Math.PI / 2) * (1 - eased)))) {
                                default:
                                    friend.UltArrows = AggregateMovement.None;
                                    break;
                                case RelativeOctant.Up:
                                    friend.UltArrows = AggregateMovement.Up;
                                    break;
                                case RelativeOctant.UpLeft:
                                    friend.UltArrows = AggregateMovement.Up | AggregateMovement.Left;
                                    break;
                                case RelativeOctant.Left:
                                    friend.UltArrows = AggregateMovement.Left;
                                    break;
                                case RelativeOctant.BottomLeft:
                                    friend.UltArrows = AggregateMovement.Down | AggregateMovement.Left;
                                    break;
                                case RelativeOctant.Bottom:
                                    friend.UltArrows = AggregateMovement.Down;
                                    break;
                                case RelativeOctant.BottomRight:
                                    friend.UltArrows = AggregateMovement.Down | AggregateMovement.Right;
                                    break;
                                case RelativeOctant.Right:
                                    friend.UltArrows = AggregateMovement.Right;
                                    break;
                                case RelativeOctant.UpRight:
                                    friend.UltArrows = AggregateMovement.Up | AggregateMovement.Right;
                                    break;
                            }
                            yield return 1;
                            if (stage != Stage.Ultimate) {
                                interruptUlt();
                                goto ultInterrupted;
                            }
                        }
                        Parent.Emote(default);
                        Parent.SpeedScalar = new SpeedScalar(1, 1);
                        Parent.GravityScalar = 1;
                        // The last arrows shown become the attack direction, so the aim locks
                        // where the wobble ended.
                        friend.EightWayMovement = friend.UltArrows;
                        friend.UltArrows = AggregateMovement.None;
                        var ultAttack = KiriAttacks.Instance.EightWay;
                        friend.ForceAttack(ultAttack, true);
                        // Half of the maximum acceleration. After the attack, or when it is cut
                        // short, horizontal speed is set to this size with its sign kept, and a
                        // speed of zero stays zero.
                        double outSpeed = Physics.GetMaxAccel(friend) / 2;
                        while (friend.SpecialState == ultAttack) {
                            yield return 1;
                            if (stage != Stage.Ultimate) {
                                Parent.SpeedX = outSpeed * Math.Sign(Parent.SpeedX);
                                interruptUlt();
                                goto ultInterrupted;
                            }
                        }
                        Parent.SpeedX = outSpeed * Math.Sign(Parent.SpeedX);
                        // While falling, pushes away from either edge when within 2 units of it.
                        while (!Parent.OnGround) {
                            if (Parent.X < 2) {
                                Parent.Move(InputDirection.Right);
                            } else if (Parent.X >= Parent.Map.Width - 2) {
                                Parent.Move(InputDirection.Left);
                            }
                            yield return 1;
                            if (stage != Stage.Ultimate) {
                                interruptUlt();
                                goto ultInterrupted;
                            }
                        }
                        // After landing, keeps walking away from an edge until clear of it. It
                        // then schedules a 1.5 s pause leading to Reset, with Counter on a hit.
                        do {
                            if (Parent.X < 2) {
                                Parent.Move(InputDirection.Right);
                            } else if (Parent.X >= Parent.Map.Width - 2) {
                                Parent.Move(InputDirection.Left);
                            } else {
                                DoPause(TimeSpan.FromSeconds(postUltPauseSeconds), Stage.Counter, Stage.Reset, ref stage, ref pause);
                                goto ultInterrupted;
                            }
                            yield return 1;
                        } while (stage == Stage.Ultimate);
                        // Reached only when stage changed during the walk away from the edge.
                        interruptUlt();
                        continue;
                    ultInterrupted:
                        continue;

                    case Stage.Counter: //hardcoded to slash
                        // Restores the movement scalars in case the counter follows an interrupted
                        // ultimate. The slash has no stage check, and IsInvulnerable is true
                        // throughout Counter.
                        Parent.SpeedScalar = new SpeedScalar(1, 1);
                        Parent.GravityScalar = 1;
                        player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
                        Parent.Face(player);
                        var slash = KiriAttacks.Instance.Basic;
                        friend.ForceAttack(slash, true);
                        while (friend.SpecialState == slash) {
                            yield return 1;
                        }
                        // The reset jump after a slash starts already protected.
                        stage = Stage.Reset;
                        resetInvulnerable = true;
                        continue;

                    case Stage.Reset:
                        Parent.SpeedScalar = new SpeedScalar(1, 1);
                        Parent.GravityScalar = 1;
                        player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
                        Parent.Face(player);

                        Franca.Vector2 fromLeft, fromRight;
                        GetResetPositions(out fromLeft, out fromRight);
                        // In this stage jumpTo holds the start point and jumpFrom the destination.
                        jumpTo = Parent.Position;
                        // Picks whichever side position is farther from the player.
                        jumpFrom = (player.Position - fromLeft).LengthSquared() < (player.Position - fromRight).LengthSquared() ? fromRight : fromLeft;
                        // ultAimTime and outSpeed are reused here as the elapsed jump time and its
                        // 0-to-1 progress.
                        ultAimTime = TimeSpan.Zero;

                        FaceCenter(jumpFrom);
                        double jumpDistAbs = Math.Abs(jumpFrom.X - jumpTo.X);
                        jumpDuration = resetJumpUnitDuration.Multiply(jumpDistAbs);
                        // The arc peak is at least 1 unit, otherwise distance/2.5, above the
                        // destination, and also at least 1 unit above the start. For example, a
                        // 10-unit jump peaks 4 above the destination and takes 10/32 s.
                        double jumpMidHeight = Math.Max(1, jumpDistAbs / 2.5);
                        Franca.Vector2 jumpMid = new Franca.Vector2(Franca.Calc.Lerp(jumpTo.X, jumpFrom.X, 0.5), Math.Min(jumpFrom.Y - jumpMidHeight, Parent.Y - 1));
                        while (Parent.Position != jumpFrom) {
                            ultAimTime += Time.GameElapsed;
                            outSpeed = Franca.Calc.Alpha(ultAimTime, jumpDuration);
                            Parent.Ground(false);
                            Parent.GravityScalar = 0;
                            Parent.Jumping = true;
                            Parent.X = Franca.Calc.Lerp(jumpTo.X, jumpFrom.X, outSpeed);
                            // The first half eases out up to the peak, and the second half eases
                            // in down to the destination.
                            if (outSpeed < 0.5) {
                                Parent.Y = Franca.Calc.Lerp(jumpTo.Y, jumpMid.Y, Franca.Easing.SineEase.Out.Ease(outSpeed * 2));
                            } else {
                                Parent.Y = Franca.Calc.Lerp(jumpMid.Y, jumpFrom.Y, Franca.Easing.SineEase.In.Ease((outSpeed - 0.5) * 2));
                            }
                            yield return 1;
                            if (outSpeed >= 1) break;
                        }
                        Parent.GravityScalar = 1;
                        // Resumes with whatever the last interrupt lambda chose, or Shoot if none
                        // ran.
                        stage = counterStage;
                        resetInvulnerable = false;
                        continue;

                    default:
                        break;
                }
                yield return 1;
            }
        }

        /// <summary>
        /// True in Interrupt and Counter, and in Reset only when resetInvulnerable is set.
        /// </summary>
        public bool IsInvulnerable() {
            return stage == Stage.Interrupt ||
                stage == Stage.Counter ||
                (stage == Stage.Reset && resetInvulnerable);
        }

        /// <summary>
        /// During Reset a hit does not interrupt; it only sets resetInvulnerable for the rest of
        /// the jump. In any other stage it switches to Interrupt and cancels Erin's melee and
        /// forced attack.
        /// </summary>
        public void OnTakeDamage() {
            if (stage == Stage.Reset) {
                resetInvulnerable = true;
            } else {
                stage = Stage.Interrupt;
                {
                    var erin = Parent as RalsaFen.Entities.Erin;
                    if (erin != null) {
                        erin.CancelMeleeAttack();
                        erin.ForceAttack(KiriAttacks.Instance.None, true);
                    }
                }
            }
            // Starts hurt emote 2 in every case, and the Interrupt stage waits for it to end.
            Parent.Emote(new RalsaFen.Sprites.EmoteAnim(2, 0.35));
        }

        /// <summary>
        /// Each side falls back on its own to 3.5 units in from that edge, at Y equal to map height
        /// minus 3; a 40-wide map gives X values of 3.5 and 36.5.
        /// </summary>
        private void GetResetPositions(out Franca.Vector2 left, out Franca.Vector2 right) {
            var leftMarker = RalsaFen.Scenes.Character.GetEntity("mapleft marker");
            var rightMarker = RalsaFen.Scenes.Character.GetEntity("mapright marker");
            left = leftMarker == null ? new Franca.Vector2(shootArrowBaseHeight, Parent.Map.Height - 3) : leftMarker.Position;
            right = rightMarker == null ? new Franca.Vector2(Parent.Map.Width - shootArrowBaseHeight, Parent.Map.Height - 3) : rightMarker.Position;
        }

        /// <summary>
        /// Faces Right when the given X lies beyond half the map width, otherwise Left.
        /// </summary>
        private void FaceCenter(Franca.Vector2 from) {
            Parent.Face(from.X > Parent.Map.Width / 2 ? Direction.Right : Direction.Left);
        }

        private void DoPause(TimeSpan duration, Stage interruptedStage, Stage nextStage, ref PauseInfo pause) {
            Stage discard = Stage.Shoot;
            DoPause(duration, interruptedStage, nextStage, ref discard, ref pause);
        }
        /// <summary>
        /// Arms a pause by resetting its timer, storing both follow-up stages and setting stage to
        /// Pause. The Pause case then counts it down.
        /// </summary>
        private void DoPause(TimeSpan duration, Stage interruptedStage, Stage nextStage, ref Stage stage, ref PauseInfo pause) {
            pause.Time = TimeSpan.Zero;
            pause.Duration = duration;
            pause.NextStage = nextStage;
            pause.InterruptedStage = interruptedStage;
            stage = Stage.Pause;
        }

    }

}
