/*
 * Kicks a released carried entity horizontally away from the entity that released it, using the
 * releaser's speed and whether it is on the ground.
 */
using System;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    public static class ICarriableExtensions {

        public static void ApplyDefaultKickMomentum(this ICarriable carriable, Entity releasedBy) {
            ApplyDefaultKickMomentum(carriable as Entity, releasedBy);
        }

        public static void ApplyDefaultKickMomentum(Entity entity, Entity releasedBy) {
            const int minMult = 2, maxMult = 3;

            if (entity == null || releasedBy == null) return;

            int mult = releasedBy.OnGround ? minMult : maxMult;


            const double maxSpeed = 1.85;
            const double staticSpeed = 1.0 / 48;
            const double keepSpeed = maxSpeed / 64.0;
            // Worked example: on the ground with releaser speed 0.01, 0.01×2 = 0.02, which is
            // raised to the 1/48 floor. In the air at speed 0.05, the speed is capped at 1.85/64 ≈
            // 0.0289, and ×3 gives ≈ 0.087.
            var speed = Math.Max(staticSpeed, Math.Min(keepSpeed, Math.Abs(releasedBy.SpeedX)) * mult);

            entity.SpeedY = 0;

            if (entity.X > releasedBy.X) {
                entity.SpeedX = speed;
            } else {
                entity.SpeedX = -speed;
            }
        }
    }
}
