/*
 * Wraps another AI and adds a collapse-and-revive cycle started by Stomped. The skeleton plays a
 * curl animation, stays crouched until deadTime (2.5 s) has passed since the stomp, then plays a
 * rise animation and hands control back to the child AI. GetTex both picks the override frame and
 * advances the state when an animation ends. Routine handles only the timed step from Collapsed to
 * Rising and ticks the child while Normal. In Normal, GetTex returns null instead of a frame.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class AISkeleton : BaseAI
    {
        public enum SkeleState
        {
            Normal,
            Collapsing,
            Collapsed,
            Rising
        }

        private TimeSpan deadTime = TimeSpan.FromSeconds(2.5);
        public BaseAI ChildAI;

        /// <summary>
        /// Harmless through collapsing, collapsed and rising alike.
        /// </summary>
        public bool IsHarmless => state != SkeleState.Normal;

        private TimeSpan stompedTime;
        private SkeleState state;
        private Vector2 baseRenderOffset;
        
        public AISkeleton(Entity parent, BaseAI childAI) : base(parent)
        {
            ChildAI = childAI;
        }

        public override ISpriteFrame GetTex(AnimState animState, bool carrying)
        {
            ISpriteFrame tex;
            switch (state)
            {
                case SkeleState.Collapsing:
                    tex = Parent.Sprite.GetCurl(animState, carrying);
                    if (Parent.HasAnimLooped)
                    {
                        Parent.ResetAnimation();
                        state = SkeleState.Collapsed;
                        // Falls through so the first crouched frame is returned in the same call
                        // that ends the curl.
                        goto case SkeleState.Collapsed;
                    }
                    else
                    {
                        return tex;
                    }
                
                case SkeleState.Collapsed:
                    tex = Parent.Sprite.GetCrouching(animState, carrying);
                    // In the last half second before rising, the render offset moves left by 0 or
                    // 1 as floor(frame*1.5) alternates parity, e.g. frame 0 gives 0 and frame 1
                    // gives 1, which shakes the sprite.
                    if (Time.Game - stompedTime >= deadTime - TimeSpan.FromSeconds(0.5))
                    {
                        Parent.RenderOffset = new Vector2(baseRenderOffset.X - (Calc.Floor(animState.Frame * 1.5)) %  2,
                            baseRenderOffset.Y);
                    }
                    return tex;
                
                case SkeleState.Rising:
                    tex = Parent.Sprite.GetRise(animState, carrying);
                    if (Parent.HasAnimLooped)
                    {
                        Parent.ResetAnimation();
                        state = SkeleState.Normal;
                        return null;
                    }
                    else
                    {
                        return tex;
                    }
                
                case SkeleState.Normal:
                default:
                    return null;
            }
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                if (Parent.Dead) yield return 1;

                switch (state)
                {
                    case SkeleState.Normal:
                        ChildAI.Tick();
                        break;
                    
                    case SkeleState.Collapsed:
                        // The rise starts at the full deadTime after the stomp; the offset saved
                        // at stomp time is restored to stop the shake.
                        if (Time.Game - stompedTime >= deadTime)
                        {
                            Parent.ResetAnimation();
                            state = SkeleState.Rising;
                            Parent.RenderOffset = baseRenderOffset;
                        }
                        break;
                }
                
                yield return 1;
            }
        }

        public override void OnCollideH(RectangleF source)
        {
            // Horizontal collisions reach the child only while it is in control.
            if (state == SkeleState.Normal) ChildAI.OnCollideH(source);
        }

        /// <summary>
        /// Saves the current render offset so the shake can later be undone, and restarts the
        /// animation for the curl; calling it again mid-cycle restarts the collapse timer.
        /// </summary>
        public void Stomped()
        {
            stompedTime = Time.Game;
            state = SkeleState.Collapsing;
            Parent.ResetAnimation();
            baseRenderOffset = Parent.RenderOffset;
        }
    }
}
