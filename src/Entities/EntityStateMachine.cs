/*
 * Defines an abstract base for per-entity states in which every hook has a default. Input and
 * Update return null, the collision hooks return false, CanJump returns true, and the rest do
 * nothing. Input and Update return an EntityStateMachine, and Enter receives the state being left,
 * so subclasses can name the state that follows.
 */
using System;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities
{
    public abstract class EntityStateMachine
    {
        /// <summary>
        /// The pressed times are passed by ref, so a state can read or overwrite when each button
        /// was pressed.
        /// </summary>
        public virtual EntityStateMachine Input(Entity entity,
            AggregateMovement movement,
            InputType main, InputType alt, InputType special,
            ref TimeSpan mainPressedTime, ref TimeSpan altPressedTime, ref TimeSpan specialPressedTime)
        {
            return null;
        }

        public virtual EntityStateMachine Update(Entity entity, TimeSpan elapsed)
        {
            return null;
        }

        public virtual void OnDamageEntity(Entity source, Entity target, DamageType type)
        {
        }

        public virtual void OnMeleeAttackEnded(Entity entity, MeleeAttackInst attack)
        {
        }

        public virtual void Enter(Entity entity, EntityStateMachine enterFrom)
        {
        }

        public virtual void Exit(Entity entity)
        {
        }

        public virtual bool OnCollideH(Entity entity, RectangleF rect, Direction blockDirection)
        {
            return false;
        }

        public virtual bool OnCollideV(Entity entity, RectangleF rect, Direction blockDirection)
        {
            return false;
        }

        public virtual bool CanJump(Entity entity)
        {
            return true;
        }
    }
}
