/*
 * Fades the current mode's Alpha over a PauseAction's duration, from its value at start to 0 for a
 * fade out or to 1 for a fade in.
 */
using Franca;
using System;

namespace RalsaFen.Scenes.Actions
{
    public class FadeInOut : PauseAction
    {
        public bool FadeOut { get; private set; }
        private double fromAlpha;
        private double toAlpha;

        public FadeInOut(bool fadeOut, TimeSpan duration, bool realTime = false, Action<double> onTick = null) : base(duration, realTime, onTick)
            => FadeOut = fadeOut;

        public override void OnStart()
        {
            // Captured at start so the fade continues from the present alpha; fading in from 0.4
            // runs 0.4 to 1.
            fromAlpha = Core.CurrentMode.Alpha;
            toAlpha = FadeOut ? 0.0 : 1.0;
            base.OnStart();
        }

        public override void Update()
        {
            var lerpAmt = Calc.Alpha(Elapsed, Duration);
            Core.CurrentMode.Alpha = Calc.Lerp(fromAlpha, toAlpha, lerpAmt);
            // base.Update then reports the same progress to onTick.
            base.Update();
        }
    }
}
