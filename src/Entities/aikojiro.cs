/*
 * Drives a boss through a cycle of attack stages from one coroutine, Routine, which yields once
 * per frame and branches on the stage field. The normal order is Triangulation (perch, sink,
 * lunge, dive), then AppleToss (throw apples while jumping back to a perch), then Apples (vanish,
 * detonate the apples, slam down), then Triangulation again. OnTakeDamage overwrites stage with
 * Interrupt. Most wait loops notice this after their yield, store the stage to resume in
 * interruptStage and jump to loopBreak. OnParentUpdate moves the thrown apples along their paths,
 * and nothing else in this class does.
 */
using System;
using System.Collections.Generic;
using Franca;
using Easing = Franca.Easing;

namespace RalsaFen.Entities
{
    public class AIKojiro : BaseAI
    {
        /// <summary>
        /// Y grows downward here: the perches at Y 6 and 4 sit near the top, and the fallback floor
        /// is Map.Height - 3.
        /// </summary>
        private const double triangulationHeightFromTopOfMap = 6;
        private const double triangulationGravityScalar = 0.25;
        /// <summary>
        /// How far above the player's Y the sinking boss stops before it lunges; stealth adds more
        /// height.
        /// </summary>
        private const double triangulationHeightDist = 1.5;
        private const double appleTossHeightFromTopOfMap = 6;
        /// <summary>
        /// Apple counts come from random.Next(minApples, maxApples + 1), which makes the upper
        /// bound inclusive: 4 or 5 apples.
        /// </summary>
        private const int minApples = 4;
        private const int maxApples = 5;
        /// <summary>
        /// Range of the random throw distance, before _GetApplePosition stretches X by 1.5 and
        /// squashes Y by 0.8.
        /// </summary>
        private const double minAppleDist = 2.25;
        private const double maxAppleDist = 7;
        private const double appleTossEmoteSpeed = 4;
        /// <summary>
        /// If the distance from an exploding apple to the player's hitbox centre is below this, the
        /// player is hit.
        /// </summary>
        private const double appleExploRadius = 1.5;

        private static readonly TimeSpan triangulateJumpDuration = TimeSpan.FromSeconds(0.5);
        private static readonly TimeSpan triangulateLungeDuration = TimeSpan.FromSeconds(0.75);
        private static readonly TimeSpan triangulatePreDiveWaitDuration = TimeSpan.FromSeconds(0.25);
        /// <summary>
        /// Dive speed: 0.75 / 27 ≈ 0.0278 s per unit, so a 9-unit dive takes 0.25 s. Apples fly at
        /// the same rate.
        /// </summary>
        private static readonly TimeSpan triangulateDiveDurationPerUnit = TimeSpan.FromSeconds(triangulateLungeDuration.TotalSeconds / 27);
        private static readonly TimeSpan appleTossJumpDuration = TimeSpan.FromSeconds(0.5);
        private static readonly TimeSpan appleLerpDurationPerUnit = triangulateDiveDurationPerUnit;
        /// <summary>
        /// The first apple goes off 0.5 + 0.25 = 0.75 s after the boss vanishes, and each later one
        /// 0.25 s after the one before.
        /// </summary>
        private static readonly TimeSpan appleExploWait = TimeSpan.FromSeconds(0.5);
        private static readonly TimeSpan appleExploDuration = TimeSpan.FromSeconds(0.25);

        /// <summary>
        /// One shared instance is passed to Touch for every apple explosion.
        /// </summary>
        private static readonly ExplosiveAppleDamageSource explosiveAppleDamage = new ExplosiveAppleDamageSource();
        public static ExplosiveAppleDamageSource ExplosiveAppleDamage
        {
            get { return explosiveAppleDamage; }
        }

        private Stage stage;
        /// <summary>
        /// Seeded from the game's pseudo-random seed; it picks perch sides, apple counts, apple
        /// targets and stealth offsets.
        /// </summary>
        private System.Random random;
        /// <summary>
        /// Sends the first perch jump to the side the boss already stands on instead of a coin
        /// flip. Whichever of Triangulation or AppleToss runs first clears it.
        /// </summary>
        private bool isFirstTriangulation;
        /// <summary>
        /// Tracked apples, newest at index 0 because SpawnApple inserts at the front.
        /// </summary>
        private List<BadApple> apples;

        public AIKojiro(Entity parent) : base(parent)
        {
            random = new RNG(Core.GetPseudoRandomGameSeed());
            apples = new List<BadApple>();
        }

        /// <summary>
        /// Kills every tracked apple but leaves the list itself as it is.
        /// </summary>
        public void CleanUp()
        {
            if (apples != null)
            {
                foreach(BadApple a in apples)
                {
                    a.Die();
                }
            }
        }

        /// <summary>
        /// The floor height comes from the left extent only; the fallback extents use the same Y on
        /// both sides.
        /// </summary>
        private double GetFloorY()
        {
            GetMapExtent(out Vector2 l, out Vector2 r);
            return l.Y;
        }
        /// <summary>
        /// Reads the walkable span from two named marker entities. A missing marker falls back to
        /// 4.5 in from that side at Height - 3; for a map 40 wide the fallbacks are X 4.5 and 35.5.
        /// </summary>
        private void GetMapExtent(out Vector2 left, out Vector2 right)
        {
            Entity marker = Scenes.Character.GetEntity("mapleft marker", true);
            left = marker == null ? new Vector2(4.5, Parent.Map.Height - 3) : marker.Position;

            marker = Scenes.Character.GetEntity("mapright marker", true);
            right = marker == null ? new Vector2(Parent.Map.Width - 4.5, Parent.Map.Height - 3) : marker.Position;
        }
        private void FaceCenter(Vector2 from)
        {
            // The right half faces Left and the left half faces Right, toward the centre.
            Parent.Face(from.X > Parent.Map.Width / 2 ? Direction.Left : Direction.Right);
        }

        /// <summary>
        /// Picks a target near the point halfway between entPos and the floor. The angle lies in
        /// [0, 1.5π); shifting it by -π/4 gives [-π/4, 5π/4): the upper half-circle plus 45° below
        /// each side. The distance in [2.25, 7) is stretched 1.5× sideways, then flipped and scaled
        /// 0.8× vertically because Y grows downward. Example: an angle of 3π/4 gives direction (0,
        /// 1), and at distance 4 the offset is (0, -3.2), straight up.
        /// </summary>
        private Vector2 _GetApplePosition(Vector2 entPos)
        {
            double y = GetFloorY();
            Vector2 v = new Vector2(entPos.X, (entPos.Y + y) / 2);
            double angle = random.NextDouble() * System.Math.PI * 1.5;
            Vector2 direction = new Vector2(System.Math.Cos(angle - System.Math.PI / 4), System.Math.Sin(angle - System.Math.PI / 4));
            Vector2 diff = (minAppleDist + random.NextDouble() * (maxAppleDist - minAppleDist)) * direction;
            diff *= new Vector2(1.5, -0.8);
            Vector2 pos = v + diff;
            // Keeps each target at least 0.75 above the floor.
            if (pos.Y >= y - 0.75)
            {
                pos = new Vector2(pos.X, y - 0.75);
            }
            return pos;
        }
        /// <summary>
        /// Tries up to 16 candidates and rejects any within 4 units of an existing apple's target.
        /// If all of them fail, a 17th candidate is returned unchecked, so the call always returns
        /// a position.
        /// </summary>
        private Vector2 GetApplePosition(Vector2 entPos)
        {
            for (int i = 0; i < 16; i++)
            {
                Vector2 v = _GetApplePosition(entPos);
                bool isOk = true;
                foreach (BadApple a in apples)
                {
                    if ((a.LerpTo - v).Length() < 4)
                    {
                        isOk = false;
                        break;
                    }
                }
                if (isOk)
                {
                    return v;
                }
            }
            return _GetApplePosition(entPos);
        }

        /// <summary>
        /// Drops dead or dying apples. It walks backwards so that RemoveAt never shifts an index
        /// still to be visited.
        /// </summary>
        private void CleanUpApples()
        {
            for (int i = apples.Count - 1; i >= 0; i--)
            {
                BadApple a = apples[i];
                if (a.Dead || a.Dying)
                {
                    apples.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Ends the previous volley: marks the old apples dead and forgets them before new ones are
        /// thrown.
        /// </summary>
        private void StartSpawnApples()
        {
            foreach (BadApple a in apples)
            {
                a.Dead = true;
            }
            apples.Clear();
        }
        /// <summary>
        /// A null player means nothing is thrown. If Kiri is in stealth, the aim point shifts
        /// sideways by 1.5–4 units (0–2.5 without full stealth), on a random side.
        /// </summary>
        private void SpawnApple(Entity player)
        {
            if (player == null)
            {
                return;
            }
            Vector2 off = Vector2.Zero;
            if (player is Kiri kiri && kiri.State == PlayerState.KiriStealth)
            {
                double r = 1.5 + random.NextDouble() * 2.5;
                if (!kiri.FullStealth)
                {
                    r -= 1.5;
                }

                if (random.NextDouble() < 0.5)
                {
                    r = -r;
                }

                off = new Vector2(r, 0);
            }

            // The apple starts one unit above the boss. Its flight time is the distance to its
            // target times appleLerpDurationPerUnit, and OnParentUpdate advances LerpTime from
            // zero.
            BadApple apple = EntityPool.Get<BadApple>(JVal.Null, new Vector2(Parent.X, Parent.Y - 1));
            apple.LerpTime = TimeSpan.Zero;
            apple.LerpFrom = apple.Position;
            apple.LerpTo = GetApplePosition(player.Position + off);
            apple.LerpDuration = appleLerpDurationPerUnit.Multiply((apple.LerpTo - apple.LerpFrom).Length());
            apple.Mirror = Parent.Mirror;
            apples.Insert(0, apple);

            Core.SpawnEntity(apple);

            Audio.PlaySound(AssetType.SfxThrow, 1, 1, false);
        }

        /// <summary>
        /// Prunes finished apples, then advances each remaining one. X moves linearly. Y uses sine
        /// ease In when the target is lower (larger Y) and ease Out when it is higher, so falling
        /// apples speed up and rising ones slow into place.
        /// </summary>
        public void OnParentUpdate()
        {
            CleanUpApples();
            foreach(BadApple apple in apples)
            {
                apple.LerpTime += Time.GameElapsed;

                double alpha = Calc.Alpha(apple.LerpTime, apple.LerpDuration, true);
                apple.X = Calc.Lerp(apple.LerpFrom.X, apple.LerpTo.X, alpha);
                Easing.SineEase yEase = apple.LerpTo.Y > apple.LerpFrom.Y ? Easing.SineEase.In : Easing.SineEase.Out;
                apple.Y = Calc.Lerp(apple.LerpFrom.Y, apple.LerpTo.Y, yEase.Ease(alpha));
            }
        }

        protected override IEnumerable<int> Routine()
        {
            // PauseInfo.Stage defaults to the first enum member, Triangulation, so the fight opens
            // with a 0.5 s pause followed by a triangulation.
            stage = Stage.Pause;
            isFirstTriangulation = true;
            IMeleeAttacker melee = (IMeleeAttacker)Parent;
            PauseInfo pause = new PauseInfo()
            {
                Duration = TimeSpan.FromSeconds(0.5)
            };
            // interruptStage is where the Interrupt case resumes, and counterStage is where
            // Counter goes once it finishes; the lambdas below set both.
            Stage interruptStage = default;
            Stage counterStage = default;

            // If damage lands during Triangulation, AppleToss or Counter, the fight resumes at
            // Apples. If it lands during Apples, the boss resumes at Counter, which then returns
            // to Triangulation.
            Action interruptTriangulation = () =>
            {
                interruptStage = Stage.Apples;
            };
            Action interruptAppleToss = () =>
            {
                interruptStage = Stage.Apples;
            };
            Action interruptApples = () =>
            {
                interruptStage = Stage.Counter;
                counterStage = Stage.Triangulation;
            };
            Action interruptCounter = () =>
            {
                interruptStage = Stage.Apples;
            };

            while(true)
            {
                switch(stage)
                {
                    case Stage.Pause:
                        while(pause.Time < pause.Duration)
                        {
                            // The pause timer scales with SpeedScalar.BaseScalar, like the jump,
                            // lunge, wait and dive timers below.
                            pause.Time += Time.GameElapsed.Multiply(Parent.SpeedScalar.BaseScalar);
                            yield return 1;
                            // If damage arrives during the pause, the pending target becomes the
                            // resume point. The loop then exits with stage still set to Interrupt,
                            // so the Interrupt case runs next.
                            if (stage != Stage.Pause)
                            {
                                interruptStage = pause.Stage;
                                break;
                            }
                        }
                        if (stage == Stage.Pause)
                        {
                            stage = pause.Stage;
                        }
                        break;
                    case Stage.Interrupt:
                        // Waits out the hurt emote (index 16, started by OnTakeDamage) before
                        // moving to the stored resume stage.
                        while(Parent.IsEmoting && Parent.EmoteIndex == 16)
                        {
                            yield return 1;
                        }
                        stage = interruptStage == Stage.Interrupt ? Stage.Triangulation : interruptStage;
                        break;
                    case Stage.Triangulation:
                        Audio.PlaySound(AssetType.SfxJump, 1, 0.7, false);

                        Vector2 jumpFrom = Parent.Position;
                        TimeSpan jumpTime = TimeSpan.Zero;
                        Vector2 jumpTo;
                        // The first jump goes to the perch on the boss's own side, and later jumps
                        // pick a side at random. The right perch is (Width - 2.5, 6) and the left
                        // is (2.5, 4).
                        if (isFirstTriangulation)
                        {
                            isFirstTriangulation = false;
                            jumpTo = Parent.X > (Parent.Map.Width / 2) ? new Vector2(Parent.Map.Width - 2.5, triangulationHeightFromTopOfMap) : new Vector2(2.5, triangulationHeightFromTopOfMap - 2);
                        }
                        else
                        {
                            jumpTo = random.NextDouble() < 0.5 ? new Vector2(Parent.Map.Width - 2.5, triangulationHeightFromTopOfMap) : new Vector2(2.5, triangulationHeightFromTopOfMap - 2);
                        }
                        FaceCenter(jumpTo);

                        // A scripted arc with gravity off and ease Out on Y. It ends on reaching
                        // the target or when alpha reaches 1.
                        while (Parent.Position != jumpTo)
                        {
                            jumpTime += Time.GameElapsed.Multiply(Parent.SpeedScalar.BaseScalar);

                            double alpha = Calc.Alpha(jumpTime, triangulateJumpDuration, true);

                            Parent.Ground(false, false);
                            Parent.GravityScalar = 0;
                            Parent.Jumping = true;
                            Parent.X = Calc.Lerp(jumpFrom.X, jumpTo.X, alpha);
                            Parent.Y = Calc.Lerp(jumpFrom.Y, jumpTo.Y, Easing.SineEase.Out.Ease(alpha));

                            yield return 1;
                            // After each yield the loop checks stage. A change means OnTakeDamage
                            // ran, so the handler records where to resume and the goto skips the
                            // rest of this stage.
                            if (stage != Stage.Triangulation)
                            {
                                interruptTriangulation();
                                goto loopBreak;
                            }
                            if (alpha >= 1)
                            {
                                break;
                            }
                        }
                        // A quarter of normal gravity lets the boss sink slowly from the perch.
                        Parent.GravityScalar = triangulationGravityScalar;

                        Parent.Emote(new Sprites.EmoteAnim(1, 1, false, true));

                        Entity player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
                        Kiri kiri = player as Kiri;
                        double stealthOffset = 0;
                        // Stealth raises the point where the sink stops: 2.5–5 units higher in
                        // full stealth and 0–2.5 otherwise.
                        if (kiri != null && kiri.State == PlayerState.KiriStealth)
                        {
                            double r = 2.5 + random.NextDouble() * 2.5;
                            if (!kiri.FullStealth)
                            {
                                r -= 2.5;
                            }

                            stealthOffset = r;
                        }

                        // Sinks until Y reaches player.Y - 1.5 - stealthOffset; with the player at
                        // Y 20 and no stealth, it stops at 18.5.
                        while (Parent.Y < player.Y - triangulationHeightDist - stealthOffset)
                        {
                            yield return 1;
                            if (stage != Stage.Triangulation)
                            {
                                interruptTriangulation();
                                goto loopBreak;
                            }
                        }
                        Audio.PlaySound(AssetType.SfxRisingStrike, 2, Player.GetRandomPitch(0.8), false);
                        Parent.GravityScalar = 0;

                        Parent.Emote(new Sprites.EmoteAnim());
                        Vector2 lungeFrom = Parent.Position;
                        // Lunges horizontally at the current height to the far wall, X 1 or Width
                        // - 1, away from the side it is on.
                        Vector2 lungeTo = Parent.X > Parent.Map.Width / 2 ? new Vector2(1, Parent.Y) : new Vector2(Parent.Map.Width - 1, Parent.Y);
                        TimeSpan lungeTime = TimeSpan.Zero;
                        while (Parent.Position != lungeTo)
                        {
                            lungeTime += Time.GameElapsed.Multiply(Parent.SpeedScalar.BaseScalar);

                            double alpha = Calc.Alpha(lungeTime, triangulateLungeDuration, true);

                            Parent.Position = Vector2.Lerp(lungeFrom, lungeTo, alpha);
                            // Starts a new hitbox whenever the previous swing ends, so the sweep
                            // keeps hitting until it arrives.
                            if (!melee.MeleeAttack.Active)
                            {
                                MeleeBase.Melee(melee, new Rectangle(-8, 0, 64, 32), 0, MeleeAttackFlags.None, 2, 1);
                            }

                            yield return 1;
                            if (stage != Stage.Triangulation)
                            {
                                interruptTriangulation();
                                goto loopBreak;
                            }
                            if (alpha >= 1)
                            {
                                break;
                            }
                        }

                        // Pauses 0.25 s facing the centre before the dive.
                        Parent.Emote(new Sprites.EmoteAnim(3, 1, false, true));
                        FaceCenter(Parent.Position);
                        TimeSpan waitTime = TimeSpan.Zero;
                        while (waitTime < triangulatePreDiveWaitDuration)
                        {
                            waitTime += Time.GameElapsed.Multiply(Parent.SpeedScalar.BaseScalar);
                            yield return 1;
                            if (stage != Stage.Triangulation)
                            {
                                interruptTriangulation();
                                goto loopBreak;
                            }
                        }

                        Audio.PlaySound(AssetType.SfxBladeDash, 2, Player.GetRandomPitch(1.2), false);

                        Parent.Emote(new Sprites.EmoteAnim());

                        GetMapExtent(out Vector2 left, out Vector2 right);
                        // Aims 2 units past the player, on the side away from the boss; stealth
                        // adds jitter, and the result is clamped to the map extent. Example: boss
                        // at X 30 and player at 12 gives a target of 10.
                        double diveToX = player.X + (player.X > Parent.X ? 2 : -2);
                        if (kiri != null && kiri.State == PlayerState.KiriStealth)
                        {
                            double r = 1.5 + random.NextDouble() * 1.5;
                            if (!kiri.FullStealth)
                            {
                                r -= 1.5;
                            }

                            if (random.NextDouble() < 0.5)
                            {
                                r = -r;
                            }
                            diveToX += r;
                        }
                        if (diveToX < left.X)
                        {
                            diveToX = left.X;
                        }
                        if (diveToX > right.X)
                        {
                            diveToX = right.X;
                        }
                        Vector2 diveFrom = Parent.Position;
                        Vector2 diveTo = new Vector2(diveToX, left.Y);
                        TimeSpan diveTime = TimeSpan.Zero;
                        // The dive duration scales with distance: 13.5 units take 0.375 s.
                        TimeSpan diveDuration = triangulateDiveDurationPerUnit.Multiply((diveTo - diveFrom).Length());
                        while (Parent.Position != diveTo)
                        {
                            diveTime += Time.GameElapsed.Multiply(Parent.SpeedScalar.BaseScalar);

                            double alpha = Calc.Alpha(diveTime, diveDuration, true);

                            Parent.Position = Vector2.Lerp(diveFrom, diveTo, alpha);
                            if (!melee.MeleeAttack.Active)
                            {
                                MeleeBase.Melee(melee, new Rectangle(-8, -4, 45, 36), 0, MeleeAttackFlags.None, 4, 1);
                            }

                            yield return 1;
                            if (stage != Stage.Triangulation)
                            {
                                interruptTriangulation();
                                goto loopBreak;
                            }
                            if (alpha >= 1)
                            {
                                break;
                            }
                        }

                        // On landing it cancels the dive hitbox, restores full gravity and waits
                        // for the recovery emote. Damage during this wait counters and then goes
                        // on to AppleToss, not Apples.
                        MeleeBase.CancelMeleeAttack(melee);
                        Parent.Emote(new Sprites.EmoteAnim(5, 1, false, false));

                        Parent.GravityScalar = 1;
                        while (Parent.IsEmoting)
                        {
                            yield return 1;
                            if (stage != Stage.Triangulation)
                            {
                                interruptStage = Stage.Counter;
                                counterStage = Stage.AppleToss;
                                goto loopBreak;
                            }
                        }
                        stage = Stage.AppleToss;
                        break;
                    case Stage.AppleToss:
                        // Discards the old apples and throws one at once. After that it throws one
                        // more each time the throw emote ends, while jumping to a perch and then
                        // after landing, until all 4 or 5 are out.
                        StartSpawnApples();

                        player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
                        int appleCount = random.Next(minApples, maxApples + 1);
                        SpawnApple(player);
                        appleCount--;

                        Parent.Emote(new Sprites.EmoteAnim(6, appleTossEmoteSpeed, false, false));

                        Audio.PlaySound(AssetType.SfxJump, 1, 0.7, false);

                        // In this stage diveTo holds the start and diveFrom the perch, and
                        // diveDuration is reused as the elapsed timer.
                        diveTo = Parent.Position;
                        diveDuration = TimeSpan.Zero;

                        if (isFirstTriangulation)
                        {
                            isFirstTriangulation = false;
                            diveFrom = Parent.X > Parent.Map.Width / 2 ? new Vector2(Parent.Map.Width - 2.5, appleTossHeightFromTopOfMap) : new Vector2(2.5, appleTossHeightFromTopOfMap - 2);
                        }
                        else
                        {
                            diveFrom = random.NextDouble() < 0.5 ? new Vector2(Parent.Map.Width - 2.5, appleTossHeightFromTopOfMap) : new Vector2(2.5, appleTossHeightFromTopOfMap - 2);
                        }
                        FaceCenter(diveFrom);

                        while (Parent.Position != diveFrom)
                        {
                            diveDuration += Time.GameElapsed.Multiply(Parent.SpeedScalar.BaseScalar);

                            double alpha = Calc.Alpha(diveDuration, appleTossJumpDuration, true);

                            Parent.Ground(false, false);
                            Parent.GravityScalar = 0;
                            Parent.Jumping = true;
                            Parent.X = Calc.Lerp(diveTo.X, diveFrom.X, alpha);
                            Parent.Y = Calc.Lerp(diveTo.Y, diveFrom.Y, Easing.SineEase.Out.Ease(alpha));

                            if (!Parent.IsEmoting && appleCount > 0)
                            {
                                SpawnApple(player);
                                appleCount--;
                                Parent.Emote(new Sprites.EmoteAnim(6, appleTossEmoteSpeed, false, false));
                            }
                            yield return 1;
                            if (stage != Stage.AppleToss)
                            {
                                interruptAppleToss();
                                goto loopBreak;
                            }
                            if (alpha >= 1)
                            {
                                break;
                            }
                        }

                        // Throws any apples still left after the boss reaches the perch.
                        while (appleCount > 0)
                        {
                            if (!Parent.IsEmoting && appleCount > 0)
                            {
                                SpawnApple(player);
                                appleCount--;
                                Parent.Emote(new Sprites.EmoteAnim(6, appleTossEmoteSpeed, false, false));
                            }
                            yield return 1;
                            if (stage != Stage.AppleToss)
                            {
                                interruptAppleToss();
                                goto loopBreak;
                            }
                        }
                        stage = Stage.Apples;
                        break;
                    case Stage.Apples:
                        Player p = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue) as Player;

                        // If every apple from the toss is gone, a fresh 4–5 are thrown at once
                        // before the boss vanishes.
                        CleanUpApples();
                        if (apples.Count == 0)
                        {
                            StartSpawnApples();
                            int freshAppleCount = random.Next(minApples, maxApples + 1);
                            for (int i = 0; i < freshAppleCount; i++)
                            {
                                SpawnApple(p);
                            }
                        }

                        Audio.PlaySound(AssetType.SfxTeleportVanish, 2, 1.5, false);

                        Parent.Emote(new Sprites.EmoteAnim(7, 1, false, false));
                        while (Parent.IsEmoting)
                        {
                            yield return 1;
                        }

                        Parent.Visible = false;

                        // While invisible, the boss detonates the apples from the end of the list,
                        // so the oldest go first.
                        appleCount = apples.Count - 1;
                        TimeSpan nextExplodeTime = Time.Game + appleExploWait + appleExploDuration;
                        // Counting down keeps the remaining indices valid if OnParentUpdate prunes
                        // apples that have already exploded. The Count check ends the loop if the
                        // list shrinks below the index.
                        while (appleCount >= 0 && appleCount < apples.Count)
                        {
                            if (Time.Game >= nextExplodeTime)
                            {
                                nextExplodeTime += appleExploDuration;
                                BadApple apple = apples[appleCount--];
                                apple.Explode();
                                yield return 1;
                                // One frame passes after Explode before the distance test.
                                // Dividing the hitbox centre by Core.TileSize puts it in the same
                                // units as the apple positions.
                                if (!p.Dead && !p.Dying)
                                {
                                    Vector2 centerPos = p.GetHitbox().CenterV2 / Core.TileSize;
                                    Vector2 diff = apple.Position - centerPos;
                                    if (diff.Length() < appleExploRadius)
                                    {
                                        p.Touch(ExplosiveAppleDamage, false, false);
                                    }
                                }
                            }
                            yield return 1;
                        }
                        // Lets the last interval run out, so the slam comes at the same rhythm as
                        // the explosions.
                        while (Time.Game < nextExplodeTime)
                        {
                            yield return 1;
                        }

                        GetMapExtent(out Vector2 leftBound, out Vector2 rightBound);
                        diveFrom = new Vector2(p.X, leftBound.Y);
                        // The slam lands at the player's X on the floor. Only in full stealth is
                        // it shifted, by 0.25–1.5 to a random side, and the result is then clamped
                        // to the extent.
                        if (p is Kiri kir && kir.State == PlayerState.KiriStealth && kir.FullStealth)
                        {
                            double slamOffset = triangulationGravityScalar + random.NextDouble() * 1.25;
                            if (random.NextDouble() < 0.5)
                            {
                                slamOffset = -slamOffset;
                            }

                            diveFrom += new Vector2(slamOffset, 0);
                        }
                        if (diveFrom.X < leftBound.X)
                        {
                            diveFrom = new Vector2(leftBound.X, diveFrom.Y);
                        }
                        if (diveFrom.X > rightBound.X)
                        {
                            diveFrom = new Vector2(rightBound.X, diveFrom.Y);
                        }

                        Audio.PlaySound(AssetType.SfxClick, 2, Player.GetRandomPitch(), false);

                        // The beam particle marks the landing spot; the boss reappears only once
                        // the beam has died or its value is null.
                        Particles.ParticleRef beam = Core.SpawnParticle(AssetType.ParticleKojiroEightway, diveFrom, true, false, 8, false, false);
                        beam.Value.Animation = Sprites.AnimType.Emote2;
                        while (beam.Value != null && !beam.Value.Dead)
                        {
                            yield return 1;
                        }

                        Audio.PlaySound(AssetType.SfxBladeDash, 2, Player.GetRandomPitch(1.3), false);
                        Audio.PlaySound(AssetType.SfxRockSmash, 0.75, 1, false);
                        Audio.PlaySound(AssetType.SfxSlam, 2, 1, false);

                        Parent.Position = diveFrom;
                        Parent.Visible = true;

                        // A 32 by 4096 hitbox turns the landing point into a tall column of
                        // damage.
                        MeleeBase.Melee(melee, new Rectangle(-16, 0, 32, 4096), 0, MeleeAttackFlags.None, 8, 1);
                        while (melee.MeleeAttack.Active)
                        {
                            yield return 1;
                            // In this stage, only these last two waits check stage. A hit taken
                            // earlier in Apples is therefore handled here, sending the boss to
                            // Counter and then to Triangulation.
                            if (stage != Stage.Apples)
                            {
                                interruptApples();
                                goto loopBreak;
                            }
                        }

                        Parent.Emote(new Sprites.EmoteAnim(12, 1, false, false));
                        while (Parent.IsEmoting)
                        {
                            yield return 1;
                            if (stage != Stage.Apples)
                            {
                                interruptApples();
                                goto loopBreak;
                            }
                        }

                        stage = Stage.Triangulation;
                        break;
                    case Stage.Counter:
                        // Counter faces the nearest player, makes two melee swings and plays a
                        // recovery emote, all at speed 1.75, then moves on to counterStage.
                        Entity target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue);
                        Parent.Face(target);
                        Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(0.9), false);
                        MeleeBase.Melee(melee, new Rectangle(-16, 0, 68, 52), 0, MeleeAttackFlags.None, 9, 1.75);
                        while (melee.MeleeAttack.Active)
                        {
                            yield return 1;
                            if (stage != Stage.Counter)
                            {
                                interruptCounter();
                                goto loopBreak;
                            }
                        }

                        Audio.PlaySound(AssetType.SfxMelee, 2, Player.GetRandomPitch(1.5), false);
                        MeleeBase.Melee(melee, new Rectangle(0, 0, 52, 72), 0, MeleeAttackFlags.None, 10, 1.75);
                        while (melee.MeleeAttack.Active)
                        {
                            yield return 1;
                            if (stage != Stage.Counter)
                            {
                                interruptCounter();
                                goto loopBreak;
                            }
                        }

                        Parent.Emote(new Sprites.EmoteAnim(11, 1.75, false, false));
                        while (Parent.IsEmoting)
                        {
                            yield return 1;
                            if (stage != Stage.Counter)
                            {
                                interruptCounter();
                                goto loopBreak;
                            }
                        }

                        stage = counterStage;
                        break;
                    default:
                        // All six stages have their own case, so this branch only yields a frame
                        // for any other value.
                        yield return 1;
                        break;
                }

                // Every goto lands here; it ends this pass so the next iteration branches on the
                // new stage.
                loopBreak:;
            }
        }

        /// <summary>
        /// Switches to Interrupt, cancels any active melee and plays the hurt emote that the
        /// Interrupt case waits on. Routine reacts at its next stage check.
        /// </summary>
        public void OnTakeDamage()
        {
            stage = Stage.Interrupt;
            if (Parent is IMeleeAttacker melee)
            {
                MeleeBase.CancelMeleeAttack(melee);
            }
            Parent.Emote(new Sprites.EmoteAnim(16, 0.35, false, false));
        }

        /// <summary>
        /// Passes a local Stage, so only pause is updated and the routine's stage field keeps its
        /// value.
        /// </summary>
        private void DoPause(TimeSpan duration, Stage nextStage, ref PauseInfo pause)
        {
            Stage s = Stage.Triangulation;
            DoPause(duration, nextStage, ref s, ref pause);
        }
        /// <summary>
        /// Resets the pause timer and target and sets the given stage to Pause, so the Pause case
        /// counts from zero up to duration and then switches to nextStage.
        /// </summary>
        private void DoPause(TimeSpan duration, Stage nextStage, ref Stage stage, ref PauseInfo pause)
        {
            pause.Time = TimeSpan.Zero;
            pause.Duration = duration;
            pause.Stage = nextStage;
            stage = Stage.Pause;
        }

        /// <summary>
        /// Damage source for apple blasts: it hurts on touch and is not an instant kill.
        /// </summary>
        public sealed class ExplosiveAppleDamageSource : IDamageSource
        {
            public bool DamagesWhenTouched
            {
                get { return true; }
            }
            public bool InstantDeath
            {
                get { return false; }
            }
        }

        /// <summary>
        /// Triangulation is the first member, so it is the default value of PauseInfo.Stage and of
        /// the interrupt locals in Routine.
        /// </summary>
        private enum Stage
        {
            Triangulation,
            AppleToss,
            Apples,
            Counter,
            Pause,
            Interrupt,
        }
        private struct PauseInfo
        {
            public TimeSpan Time;
            public TimeSpan Duration;
            public Stage Stage;
        }
    }
}
