/*
 * Walks an entity horizontally toward a target X by sending left or right input on each update,
 * under a temporary speed multiplier. OnStart saves the entity's speed scalar and replaces its
 * second factor with the given speed. OnEnd clears input, restores the saved scalar and turns the
 * entity to face the given direction.
 */
using RalsaFen.Entities;
using Franca;
using System;

namespace RalsaFen.Scenes.Actions
{
    public class MoveEntityTo : ISceneAction
    {
        Entity entity;
        double fromX;
        double targetX;
        Direction direction;
        double speed;

        private Action<Entity> onMove;
        SpeedScalar cachedSpeedScalar;

        public MoveEntityTo(Entity entity, double x, Direction direction, Action<Entity> onMove = null)
            : this(entity, x, direction, 1.0, onMove)
        { }

        public MoveEntityTo(Entity entity, double x, Direction direction, double speed, Action<Entity> onMove = null)
        {
            this.entity = entity;
            this.onMove = onMove;
            this.direction = direction;
            this.speed = speed;
            // The starting X is taken at construction, not in OnStart, so the direction of travel
            // depends on where the entity was when the action was built.
            fromX = entity.X;
            targetX = x;
        }

        public virtual void OnStart()
        {
            cachedSpeedScalar = entity.SpeedScalar;
            entity.SpeedScalar = new SpeedScalar(cachedSpeedScalar.BaseScalar, speed);
        }

        public virtual void OnEnd()
        {
            entity.Move(InputDirection.None);
            entity.SpeedScalar = cachedSpeedScalar;
            entity.Face(direction);
        }

        public void Render(SpriteBatch batch) { }

        public void Update()
        {
            if (!HasReachedTarget)
                entity.Move(fromX <= targetX ? InputDirection.Right : InputDirection.Left);

            if (onMove != null)
                onMove(entity);
        }

        public void UpdateCamera(GameRenderer renderer) { }

        /// <summary>
        /// When fromX equals targetX, the leftward test entity.X &lt;= targetX is used.
        /// </summary>
        public bool HasReachedTarget => fromX < targetX ? entity.X >= targetX : entity.X <= targetX;

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, once the target is reached the action stays
        /// active until SpeedX falls to 0, unless DoNotWaitForZeroSpeed is set.
        /// </summary>
        public bool IsActive => !HasReachedTarget || entity.SpeedX != 0.0 && !DoNotWaitForZeroSpeed;

        public bool DoNotWaitForZeroSpeed { get; set; }
    }
}
