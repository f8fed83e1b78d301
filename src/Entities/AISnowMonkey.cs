/*
 * Drives a snow monkey through two phases by ticking sub-AIs each frame. Before the ambush, the
 * thrower and ambush AIs run. The ambush AI's callback, or the constructor when the monkey starts
 * grounded, sets the ambushed flag and switches to a grounded sprite with gravity. After that,
 * nothing is ticked until the parent has touched ground, and from then on only the hop AI runs.
 */
using System.Collections.Generic;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class AISnowMonkey : BaseAI
    {
        public AIAmbush AmbushAI;
        public AIStationaryThrower ThrowerAI;
        public AIHop HopAI;

        /// <summary>
        /// Set only by the second AmbushBegan overload and never cleared.
        /// </summary>
        private bool ambushed;
        /// <summary>
        /// Latches true on the first frame the parent is on ground, even before the ambush.
        /// </summary>
        private bool landed;
        private bool startGrounded;

        public AISnowMonkey(Entity parent, bool ignoreStealth, bool startGrounded)
            : base(parent)
        {
            this.AmbushAI = new AIAmbush(parent, null, AmbushBegan, null, ignoreStealth);
            this.ThrowerAI = new AIStationaryThrower(parent);
            this.HopAI = new AIHop(parent, ignoreStealth, false, 2, 120);

            this.startGrounded = startGrounded;
            if (this.startGrounded)
                AmbushBegan(this.Parent, this);
        }

        protected override IEnumerable<int> Routine()
        {
            // Each loop is a frame.
            while (true)
            {
                if (this.Parent.OnGround)
                    this.landed = true;

                if (!this.ambushed)
                {
                    this.ThrowerAI.Tick();
                    this.AmbushAI.Tick();
                }
                else if (this.landed)
                {
                    this.HopAI.Tick();
                }

                yield return 1;
            }
        }

        private static void AmbushBegan(Entity ent, AIAmbush ambushAI)
        {
            if (ent is null)
                return;

            // This callback form is handed to AIAmbush. It finds the owning AISnowMonkey through
            // the entity's AI and does nothing if that AI is of another type.
            AmbushBegan(ent, ent.AI as AISnowMonkey);
        }

        private static void AmbushBegan(Entity ent, AISnowMonkey ai)
        {
            if (ai is null)
                return;

            ai.ambushed = true;
            ent.SetSprite(Assets.Get<ISprite>(AssetType.SnowMonkeyGroundedSprite));
            ent.Jumping = true;
            ent.GravityScalar = 1;
        }
    }
}
