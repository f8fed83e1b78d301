/*
 * Gives a leaf a small upward hop and waits for it to start falling. It then turns physics off and
 * moves the leaf by script: it drifts down at one unit per second of game time and sways from side
 * to side, in step with its falling animation. GetTex shows the falling frame only while SpeedY is
 * positive.
 */
using System.Collections.Generic;
using Franca;
using Easing = Franca.Easing;

namespace RalsaFen.Entities
{
    public class AILeaf : BaseAI
    {
        public AILeaf(Entity parent) : base(parent)
        {
        }

        protected override IEnumerable<int> Routine()
        {
            Parent.Mirror = false;
            // Y grows downward, so this negative speed is a small upward hop; the loop waits until
            // physics turns it into a fall.
            Parent.SpeedY = -0.051506249999999996;
            while (Parent.SpeedY <= 0)
            {
                yield return 1;
            }
            Parent.ResetAnimation();
            Parent.ApplyPhysics = false;
            double baseX = Parent.X, baseY = Parent.Y;
            var fallingAnim = Parent.Sprite.GetAnimationInfo(Sprites.AnimType.Falling, false);
            while(true)
            {
                // Sine of the falling animation's phase: it completes one full swing per animation
                // cycle and drives an X offset of up to ±1.5.
                double swingAlpha = System.Math.Sin(Calc.Mod(Parent.AnimFrame / fallingAnim.TotalFrames, 1) * System.Math.PI * 2);
                double pauseAlpha = System.Math.Abs(swingAlpha);

                // The leaf rises by up to 0.5 at the ends of each swing, where the absolute swing
                // is largest.
                double nodFactor = Easing.SineEase.In.Ease(pauseAlpha);
                double yOffset = Calc.Lerp(0, -0.5, nodFactor);

                // Base height drops by the elapsed game seconds, so the descent is one unit per
                // second whatever the frame rate.
                baseY += Time.GameElapsed.TotalSeconds;
                Parent.X = baseX + swingAlpha * 1.5;
                Parent.Y = baseY + yOffset;
                
                yield return 1;
            }
        }

        public override Sprites.ISpriteFrame GetTex(Sprites.AnimState animState, bool carrying)
        {
            if (Parent.SpeedY > 0)
            {
                return Parent.Sprite.GetFalling(animState, carrying);
            }
            return Parent.Sprite.GetIdle(animState, carrying);
        }
    }
}
