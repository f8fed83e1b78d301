/*
 * Runs a spear-carrying enemy that keeps a melee hitbox out at all times. It either meanders
 * forever or idles and wanders at reduced speed until it spots a player or is told to chase, then
 * chases for good. MeleeAttackEnded restarts the hitbox each time it ends, and Chase sets
 * forceChase to end the idle loop.
 */
using System.Collections.Generic;
using RalsaFen;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class AISpearman : BaseAI, IChaseAI
    {
        private AIWander wanderAI;
        private AIChase chaseAI;
        private AIMeander cadetAI;

        private SpeedScalar speedScalar;
        private double stealthEffectiveness;
        private bool alwaysChase;
        private bool wander;
        private bool forceChase;

        public AISpearman(Entity parent, double spotDist, AssetType alertSound, double stealthEffectiveness, bool facingMatters, bool alwaysChase, bool wander, bool turnToChase = true, bool chaseJump = false)
            : base(parent)
        {
            this.stealthEffectiveness = stealthEffectiveness;
            this.alwaysChase = alwaysChase;
            this.wander = wander;

            wanderAI = new AIWander(Parent);
            chaseAI = new AIChase(Parent, spotDist, alertSound, stealthEffectiveness, facingMatters);
            chaseAI.Jump = chaseJump;
            chaseAI.TurnToChase = turnToChase;
            chaseAI.SpotEmote = 1;
            cadetAI = new AIMeander(Parent, false, JVal.Null, Parent.SpeedScalar.BaseScalar);

            // Kept so the full base speed can be restored after the idle slow-down.
            speedScalar = Parent.SpeedScalar;
        }

        protected override IEnumerable<int> Routine()
        {
            // Starts the spear attack once; MeleeAttackEnded re-arms it from then on.
            Melee();
            if (alwaysChase)
            {
                while (true)
                {
                    cadetAI.Tick();
                    yield return 1;
                }
            }

            // Idle and wandering movement runs with the speed scalar multiplied by 0.67.
            Parent.SpeedScalar *= 0.67;
            forceChase = false;
            while (!forceChase)
            {
                var target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y) as Player;
                if (Spotter.CanSpot(Parent, target, chaseAI.SpotDist, stealthEffectiveness, chaseAI.FacingMatters))
                    break;

                if (wander)
                {
                    wanderAI.Tick();
                }
                yield return 1;
            }

            // Restores the saved base scalar while keeping whatever custom scalar is current.
            Parent.SpeedScalar = new SpeedScalar(speedScalar.BaseScalar, Parent.SpeedScalar.CustomScalar);

            while (true)
            {
                chaseAI.Tick();
                yield return 1;
            }
        }

        /// <summary>
        /// Restarting the attack as soon as it ends keeps the spear's hitbox active without a gap.
        /// </summary>
        public void MeleeAttackEnded(MeleeAttackInst attack)
        {
            Melee();
        }

        public void Melee()
        {
            IMeleeAttacker melee = Parent as IMeleeAttacker;
            if (melee != null)
            {
                MeleeBase.Melee(melee, new Rectangle(0, 4, 32, 9), 0, MeleeAttackFlags.None);
            }
        }

        /// <summary>
        /// forceChase stops the idle loop at Routine's next check, and the chase AI is told to
        /// chase now.
        /// </summary>
        public void Chase(bool isChaseOrigin)
        {
            forceChase = true;
            chaseAI.Chase(isChaseOrigin);
        }

        public void WalkOffLedges()
        {
            if (cadetAI != null)
                cadetAI.WalkOffLedges = true;
        }

        bool IChaseAI.IsChasing
        {
            get { return ((IChaseAI)chaseAI).IsChasing; }
        }
    }
}
