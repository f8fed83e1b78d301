namespace RalsaFen.Entities
{
    using System;
    using System.Collections.Generic;
    using Franca;
    using RalsaFen.Scenes;

    public class AIKasha : BaseAI
    {
        /// <summary>
        /// Scales the smoothed heading into distance per physics tick.
        /// </summary>
        public double HeadingScalar = 1 / 20d;
        /// <summary>
        /// The distance Kasha tries to maintain from her target horizontally
        /// </summary>
        public int HChaseDist = 6;
        /// <summary>
        /// Minimum and Maximum intervals between missile throws
        /// </summary>
        public double ThrowPauseMinSeconds = 0.75, ThrowPauseMaxSeconds = 2.5;

        private TimeSpan activatedTime;
        private Vector2 heading, newHeading;
        private double parentY, offsetY;
        private Random random;
        private bool ignoreStealth;

        public AIKasha(Entity parent, bool ignoreStealth)
            : base(parent)
        {
            // Seeded from the entity alone, unlike the boss's generator.
            this.random = new RNG(parent.FixedRngHash);

            this.ignoreStealth = ignoreStealth;
        }

        protected override IEnumerable<int> Routine()
        {
            // Height is tracked here apart from the drawn Y so the bobbing offset does not add up.
            parentY = Parent.Y;

            heading = Vector2.Zero;

            // Kasha is on the left (-1) or right (+1)
            double side = double.NaN;

            // Vars for control how periodically the missile is thrown
            TimeSpan throwPause = TimeSpan.Zero;
            // Random throw pause duration.
            var throwPauseDuration = TimeSpan.FromSeconds(random.NextDouble() * (ThrowPauseMaxSeconds - ThrowPauseMinSeconds) + ThrowPauseMinSeconds);

            int direction = 1;

            activatedTime = Time.Game;

            while (true)
            {
                // Using gameTime@sine curve to simulate a floating effect up and down
                var time = (Time.Game - activatedTime);
                offsetY = Math.Sin(time.TotalSeconds * 3);

                // The closest player to Kasha
                var closestPlayer = Parent.Map?.GetNearestPlayer(Parent.X, Parent.Y) as Player;

                // Tracking the player, only if we have one to track
                newHeading = Vector2.Zero;

                if (closestPlayer != null)
                {
                    int chaseDist = HChaseDist;

                    if (closestPlayer.Stealthed && !this.ignoreStealth)
                        chaseDist *= 3;

                    // this is were she wants to go, horizontally
                    if (Parent.X > closestPlayer.X + chaseDist)
                    {
                        // Kasha wants to go left
                        side = -1;
                    }
                    else if (Parent.X < closestPlayer.X - chaseDist)
                    {
                        // Kasha wants to go right
                        side = 1;
                    }
                    else if (double.IsNaN(side))
                    {
                        // closestPlayer is within the horizontal dist range, and Kasha doesn't know
                        // which side she wants to be on yet, so she picks the one she is on.
                        side = Parent.X > closestPlayer.X ? -1 : 1;
                    }

                    // Getting Kasha's relative distance from the closestPlayer, horizontally and
                    // vertically and getting the heading to this same distance.
                    var x = closestPlayer.X + (side * chaseDist);
                    double y;

                    if (Core.CurrentMode is Game g && g.Renderer != null && g.Renderer.Camera != null)
                        y = (g.Renderer.Camera.Position.Y / Core.TileSize) + 3.5;
                    else
                        y = Math.Max(3, closestPlayer.Y - 5);

                    var targetPos = new Vector2(x, y);

                    // This doesn't need to be normalized as we normalize it below
                    newHeading = targetPos - new Vector2(Parent.X, parentY);

                    // Only the sign of each axis is kept, so the speed does not depend on
                    // distance; a diagonal becomes a unit 45-degree vector after normalizing.
                    newHeading = new Vector2(Math.Sign(newHeading.X), Math.Sign(newHeading.Y));

                    if (newHeading != Vector2.Zero)
                        newHeading = newHeading.Normalize();

                    // Speed matches the player's horizontal speed times 60, with at least 2.
                    var playerSpeed = Math.Max(2, Math.Abs(closestPlayer.SpeedX) * 60); // Min Speed

                    // If we're going the opposite way as the player, use min speed to "counterbalance" the player.
                    if (Math.Sign(newHeading.X) != Math.Sign(closestPlayer.X - Parent.X))
                        playerSpeed = 2;

                    newHeading *= playerSpeed;
                }

                // Throw until it's pauseThreshold=Time span, then clear the TimeSpan and regen the threshold.
                throwPause += Time.GameElapsed;

                if (throwPause >= throwPauseDuration)
                {
                    // Subtracting keeps the leftover time, so a late frame does not push back the
                    // next throw.
                    throwPause -= throwPauseDuration;
                    throwPauseDuration = TimeSpan.FromSeconds(random.NextDouble() * (ThrowPauseMaxSeconds - ThrowPauseMinSeconds) + ThrowPauseMinSeconds);

                    // Only throw a missile if Kasha is within any player's screen active boundary
                    if (Entity.IsOnScreen(this.Parent))
                    {
                        var kasha = this.Parent as ISkullThrower;

                        // Throw missile
                        if (kasha != null && closestPlayer != null)
                        {
                            if (!closestPlayer.FullStealth || this.ignoreStealth)
                            {
                                // Always true here, since the check above already needs a player.
                                if (closestPlayer != null)
                                    direction = closestPlayer.X > Parent.X ? 1 : -1;

                                kasha.Throw(direction);
                            }
                        }
                    }
                }

                yield return 1; // Next frame
            }
        }

        /// <summary>
        /// Steps through Kasha's floating path
        /// </summary>
        /// <param name="elapsed">The time elasped during the last frame.</param>
        public override void PhysicsTick(global::System.TimeSpan elapsed)
        {
            // Moves 1/200 toward the target heading each tick, so turns are smooth and slow.
            heading = (heading * 199 + newHeading * 1) / 200;

            // Kasha controls left & right
            Parent.X += heading.X * HeadingScalar;

            // Kasha controls her absolute height, kept apart from the rendered y
            parentY += heading.Y * HeadingScalar;

            // Kasha's rendered height, which is controlled by both herself, and the floating effect
            Parent.Y = parentY + offsetY;
        }

        public override void OnActivate()
        {
            // Keep the floating synced
            this.activatedTime = Time.Game;
        }
    }
}
