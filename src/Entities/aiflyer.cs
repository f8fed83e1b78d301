/*
 * Moves its parent back and forth along one axis on a smooth periodic path, with physics turned
 * off, measured from the position and time that OnActivate records. Each tick, Routine turns
 * elapsed time into an offset scaled by flyDistance and writes it through ParentPos to Y or X. For
 * horizontal flight it also flips the entity whenever its direction of travel disagrees with its
 * mirroring.
 */
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities
{
    public class AIFlyer : BaseAI
    {

        private TimeSpan initialTime;
        private double initialPos;
        private bool isVertical;
        private double prevPos;
        private bool flipAxis;
        private double flyDistance;

        /// <summary>
        /// Without an axis given, flight is vertical with the default distance of 5.
        /// </summary>
        public AIFlyer(Entity parent) : this(parent, true) { }
        public AIFlyer(Entity parent, bool vertical, double flyDistance = 5) : base(parent)
        {
            FlightSpeedScalar = 1.0;
            Parent.ApplyPhysics = false;

            isVertical = vertical;
            this.flyDistance = flyDistance;
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                double posAmount;

                if (isVertical)
                {
                    // This reduces to cos/2 - 0.5, which runs from 0 to -1, so the path starts at
                    // the initial position and swings one full flyDistance to the negative side;
                    // at the base rate of 1.5 radians per second a cycle takes about 4.19 seconds.
                    posAmount = -(1 - (((Math.Cos((AITime.Total - initialTime).TotalSeconds * 1.5 * FlightSpeedScalar)) / 2) + 0.5));
                }
                else
                {
                    // The sine term ranges from -0.5 to 0.5, so horizontal flight is centred on
                    // the start: with flyDistance 5 the entity moves 2.5 either way.
                    posAmount = (Math.Sin((AITime.Total - initialTime).TotalSeconds * 1.5 * FlightSpeedScalar)) / 2;
                    //Horizontal mirroring is inverted in some places.
                    if (flipAxis) posAmount = -posAmount;

                }

                posAmount *= flyDistance;

                ParentPos = initialPos + posAmount;

                if (!isVertical)
                {
                    // The entity turns when it starts moving toward its back: a mirrored entity
                    // flips on increasing position and an unmirrored one on decreasing position.
                    if (Parent.Mirror)
                    {
                        if (ParentPos > prevPos) Parent.Flip();
                    }
                    else
                    {
                        if (ParentPos < prevPos) Parent.Flip();
                    }
                }

                prevPos = ParentPos;
                yield return 1;
            }
        }

        public override void OnActivate()
        {
            initialTime = AITime.Total;
            initialPos = ParentPos;

            if (!isVertical)
            {
                // This is read once at activation, so an entity placed mirrored starts its swing
                // in the opposite direction.
                flipAxis = Parent.Mirror;
            }
        }

        private double ParentPos
        {
            get
            {
                if (isVertical) return Parent.Y;
                return Parent.X;
            }
            set
            {
                if (isVertical)
                {
                    Parent.Y = value;
                    return;
                }
                Parent.X = value;
            }
        }

        public double FlightSpeedScalar { get; set; }

    }
}
