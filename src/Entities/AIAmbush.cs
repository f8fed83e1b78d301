/*
 * Holds an entity motionless in the air, with gravity off, until the nearest player walks into a
 * narrow column beneath it, then drops it and hands control to another AI. The constructor saves
 * the parent's gravity scalar and sets it to zero. Routine polls once per yielded frame, sets
 * gravity to 1 for the fall, waits for ground contact and then puts the saved scalar back. The
 * begin and end callbacks bracket the fall, and PostAmbushAI is ticked from inside this routine
 * until it reports Done.
 */
using System;
using System.Collections.Generic;
using RalsaFen;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public class AIAmbush : BaseAI
    {
        public BaseAI PostAmbushAI;

        private double gravScalar;
        private Action<Entity, AIAmbush> onBeginAmbush;
        private Action<Entity, AIAmbush> onEndAmbush;

        private bool ignoreStealth;

        public AIAmbush(Entity parent, BaseAI postAmbushAI, Action<Entity, AIAmbush> onBeginAmbush, Action<Entity, AIAmbush> onEndAmbush, bool ignoreStealth = false) : base(parent)
        {
            PostAmbushAI = postAmbushAI;
            this.onBeginAmbush = onBeginAmbush;
            this.onEndAmbush = onEndAmbush;
            this.ignoreStealth = ignoreStealth;

            gravScalar = parent.GravityScalar;
            parent.GravityScalar = 0;
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                var player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y) as Player;
                var height = Parent.Sprite != null ? Parent.Sprite.SizeY : 1;
                if (player != null)
                {
                    // Trigger zone: the player is within 2 tiles of the parent horizontally and no
                    // higher than half the parent's sprite height above it; the height is 1 when
                    // there is no sprite.
                    if (player.X >= Parent.X - 2 && player.X <= Parent.X + 2 && player.Y >= Parent.Y - height / 2.0)
                    {
                        if (!player.Stealthed || ignoreStealth)
                        {
                            var noObstacles = true;
                            // Steps down tile rows from the parent to just above the player; any
                            // blocking tile in the parent's column cancels the drop for this
                            // frame, and polling continues.
                            for (var i = Parent.Y; i < player.Y - 0.5; i++)
                            {
                                if (Parent.Map.IsBlockingTile(Parent.X, i))
                                {
                                    noObstacles = false;
                                }
                            }

                            if (noObstacles) break;
                        }
                    }
                }

                yield return 1;
            }

            // Gravity is forced to 1 for the fall rather than to the saved value, which is only
            // restored after landing.
            Parent.GravityScalar = 1;
            if (onBeginAmbush != null) onBeginAmbush(Parent, this);
            while (true)
            {
                if (Parent.OnGround) break;
                yield return 1;
            }

            Parent.GravityScalar = gravScalar;
            if (onEndAmbush != null) onEndAmbush(Parent, this);

            while (!PostAmbushAI.Done)
            {
                PostAmbushAI.Tick();
                yield return 1;
            }
        }

    }
}
