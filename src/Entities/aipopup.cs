/*
 * Hides its parent below its placed position and raises it in a fixed loop. The parent lurks
 * invisible and unkillable for 1.5 seconds, waits while a player stands over it, rises visibly
 * over 1 second, threatens at the top for 1.5 seconds, sinks over 1 second, and then repeats.
 * lastPhaseTime marks the start of the current phase and is advanced by each phase's fixed length
 * rather than set to the current time. Entities implementing IPopup get optional animation calls
 * and an Apex callback that receives the player octant taken as the rise began. PlayerOctant is
 * refreshed on every tick of every phase.
 */
using Franca;
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities
{
    public class AIPopup : BaseAI
    {
        const double phaseLurkSeconds = 1.5;
        const double phaseRiseSeconds = 1.0;
        const double phaseThreatSeconds = 1.5;
        const double phaseLowerSeconds = 1.0;
        TimeSpan lastPhaseTime;

        double minY;
        double maxY;

        bool useAnims;
        bool ignoreStealth;

        public AIPopup(Entity parent, bool ignoreStealth, bool useAnims = false) : base(parent)
        {
            // Routine sets the position directly, so physics is turned off; movement speed is also
            // halved.
            Parent.ApplyPhysics = false;
            Parent.SpeedScalar *= 0.5;
            this.useAnims = useAnims;
            this.ignoreStealth = ignoreStealth;
        }

        /// <summary>
        /// Reports a player close enough to block emerging: the nearest player within 5 units whose
        /// bounds overlap the span 2 units either side of the parent's X and whose Y is below maxY
        /// + 3.
        /// </summary>
        bool Stuck()
        {
            //Emulates a soft CanCollide, without requiring
            //all of our various entities that use that feature (and more)
            //to be rewritten.
            if (!(Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue) is Player p)) return false;

            var dist = p.Position - Parent.Position;

            if (dist.Length() > 5) return false;

            p.GetCollisionInfo(out var _, out var bounds, out var _);
            if (bounds.Right >= Parent.X - 2 &&
                bounds.Left <= Parent.X + 2 &&
                p.Y < maxY + 3)
                return true;
            return false;
        }

        protected override IEnumerable<int> Routine()
        {
            var popup = Parent as IPopup;
            var animY = true;
            while (true)
            {
                //Phase One: Lurk
                Parent.CanBeKilled = false;
                // While lurking, the entity can be neither seen nor killed.
                Parent.Visible = false;

                var elapsed = Time.Game - lastPhaseTime;

                // On the first cycle OnActivate has backdated lastPhaseTime by 1 second, so the
                // first lurk lasts only about 0.5 seconds.
                while (elapsed < TimeSpan.FromSeconds(phaseLurkSeconds))
                {
                    GetPlayerOctant();
                    if (animY) Parent.Y = maxY;
                    yield return 1;
                    elapsed += Time.GameElapsed;
                }
                //if the player is directly on us, stall.
                while (Stuck())
                {
                    GetPlayerOctant();
                    yield return 1;
                }
                Parent.CanBeKilled = true;
                Parent.Visible = true;

                {
                    // The rise is timed from the moment the lurk passed 1.5 seconds rather than
                    // from now, so any overshoot of the lurk counts toward the rise.
                    lastPhaseTime = Time.Game - (elapsed - TimeSpan.FromSeconds(phaseLurkSeconds));
                    elapsed -= lastPhaseTime + TimeSpan.FromSeconds(phaseLurkSeconds);

                    //We are bursting of of the ground and have to face the player
                    //so that the animation shows them easier.
                    var p = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y, double.MaxValue) as Player;
                    // A stealthed player is not faced unless ignoreStealth is set.
                    if (p != null) if (!p.Stealthed || ignoreStealth) Parent.Face(p);

                    GetPlayerOctant();

                    // The octant is saved before rising so Apex receives where the player was when
                    // the rise began.
                    RelativeOctant targetOctant = PlayerOctant;
                    if (useAnims && popup != null)
                    {
                        popup.PopupAnim(PopupAnimType.Ascend);


                    }
                    while (elapsed < TimeSpan.FromSeconds(phaseRiseSeconds))
                    {
                        GetPlayerOctant();
                        // Moves from maxY to minY over the rise: with minY 10 and a sprite 2 units
                        // high, maxY is 12.5, and at 0.5 seconds Y is 11.25.
                        if (animY) Parent.Y = Calc.Lerp(maxY, minY, Calc.Clamp(elapsed.TotalSeconds / phaseRiseSeconds, 0, 1));

                        yield return 1;
                        elapsed = Time.Game - lastPhaseTime;
                    }
                    if (popup != null)
                    {
                        if (useAnims)
                        {
                            // After the post-ascend animation, Apex waits until the parent is no
                            // longer emoting.
                            popup.PopupAnim(PopupAnimType.PostAscend);
                            while (Parent.IsEmoting) yield return 1;
                        }


                        popup.Apex(this, targetOctant);
                    }
                }
                {
                    // The threat phase starts exactly 1 second after the rise started.
                    lastPhaseTime += TimeSpan.FromSeconds(phaseRiseSeconds);
                    elapsed -= lastPhaseTime;
                    //Phase Two: Threat Player (doesn't move)
                    while (elapsed < TimeSpan.FromSeconds(phaseThreatSeconds))
                    {
                        GetPlayerOctant();
                        if (animY) Parent.Y = minY;
                        yield return 1;
                        elapsed = Time.Game - lastPhaseTime;
                    }
                    lastPhaseTime += TimeSpan.FromSeconds(phaseThreatSeconds);
                    elapsed -= lastPhaseTime;

                    if (useAnims && popup != null)
                    {
                        popup.PopupAnim(PopupAnimType.Descend);
                    }

                    //Phase Three: Go Back Down into Lurk
                    while (elapsed < TimeSpan.FromSeconds(phaseLowerSeconds))
                    {
                        GetPlayerOctant();

                        // Sinks from minY back to maxY, mirroring the rise.
                        if (animY) Parent.Y = Calc.Lerp(minY, maxY, Calc.Clamp(elapsed.TotalSeconds / phaseLowerSeconds, 0, 1));
                        yield return 1;
                        elapsed = Time.Game - lastPhaseTime;
                    }
                    // The next lurk begins as soon as lowering ends.
                    lastPhaseTime += TimeSpan.FromSeconds(phaseLowerSeconds);
                }

            }
        }

        private void GetPlayerOctant()
        {
            PlayerOctant = Entity.GetPlayerOctant(Parent);
        }

        public override void OnActivate()
        {
            // Backdating by one lowering phase lets the first cycle begin as if lowering had just
            // finished.
            lastPhaseTime = Time.Game - TimeSpan.FromSeconds(phaseLowerSeconds);
            minY = Parent.Y;
            // The hidden position sits one sprite height plus 0.5 beyond the placed Y, and the
            // placed Y is where the entity stands at its apex.
            maxY = (minY + Parent.Sprite.SizeY) + 0.5;
        }

        public RelativeOctant PlayerOctant { get; protected set; }
    }
}
