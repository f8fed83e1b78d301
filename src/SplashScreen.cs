/*
 * Runs the opening splash screen as a Mode that hands control to a preset next mode. Start builds
 * a real-time tween sequence: 1.5 seconds of blank, then t rises from 0 to 1 over the scribble
 * sound's length while the sound plays, then a 3-second hold. RenderHD uses t to crossfade between
 * two splash textures through a wipe texture. Update ends the screen once the sequence stops
 * running, and nearly any input ends it early.
 */
using Franca;
using Franca.Audio;
using Franca.Tweening;
using RalsaFen.Transitions;
using System;

namespace RalsaFen
{
    public class SplashScreen : Mode
    {
        Mode nextMode;
        public bool ExitToOverworld { get; set; }

        public SplashScreen(Container parent, Mode nextMode) : base(parent)
        {
            Console.WriteLine("Creating 'SplashScreen' mode");
            this.nextMode = nextMode;
        }

        /// <summary>
        /// With a two-second scribble sound, the screen lasts 1.5 + 2 + 3 = 6.5 seconds before
        /// Update finishes it.
        /// </summary>
        public override void Start()
        {
            Console.WriteLine("Starting 'SplashScreen' mode");
            sequence = new TweenSequence(Core.RealTimeTweens)
                .Add(Tween.Pause(1.5)) // Hide logo for 1.5 seconds
                .Add(Tween.Double().From(0).To(1).Duration(Assets.Get<Sound>(AssetType.SfxScribble).Duration)
                    .OnTick(v => t = (float)v)
                    .OnStart(() => Audio.PlaySound(AssetType.SfxScribble))
                )
                .Add(Tween.Pause(3)) // wait
                ;
            sequence.Start();
        }

        public override bool AltButton(bool held, GameInput e)
        {
            Finish();
            return true;
        }

        public override bool MainButton(bool held, GameInput e)
        {
            Finish();
            return true;
        }

        public override bool Move(InputDirection dir, bool held, GameInput e)
        {
            Finish();
            return true;
        }

        public override bool BackButton(GameInput e, bool held)
        {
            Finish();
            return true;
        }

        public override bool StartButton(GameInput e)
        {
            Finish();
            return true;
        }

        public override bool Accept(GameInput e)
        {
            Finish();
            return true;
        }

        /// <summary>
        /// Consumes the input without finishing, so this action alone never skips the splash.
        /// </summary>
        public override bool OpenUrl(InputDevice device, GameInput e)
        {
            return true;
        }

        public override bool Cancel(GameInput e)
        {
            Finish();
            return true;
        }

        public override bool MenuSpecial(GameInput e)
        {
            Finish();
            return true;
        }

        public override bool Navigate(InputDirection dir, GameInput e)
        {
            Finish();
            return true;
        }

        public override bool SpecialButton(bool held, GameInput e)
        {
            Finish();
            return true;
        }

        public override bool KeyPress(KeyPress key)
        {
            Finish();
            return true;
        }

        /// <summary>
        /// The finished flag makes this run once, because Update keeps calling it every frame after
        /// the sequence stops and inputs can still arrive. A user skip swaps in a quick 0.1-second
        /// fade, while a natural end leaves Transition unchanged.
        /// </summary>
        void Finish(bool byUser = true)
        {
            if (!finished)
            {
                if (byUser)
                {
                    Transition = new FadeTransition(true, 0.1);
                }
                Parent.ChangeMode(nextMode);
                finished = true;
            }
        }

        public override void Update()
        {
            // Advances the shared real-time tween collection that drives sequence, using real time
            // rather than game time.
            Core.RealTimeTweens.Update(Time.Real);
            if (sequence.State != TweenState.Running)
            {
                Finish(false);
            }
        }

        public override void RenderHD(SpriteBatch batch, Rectangle viewport, double alpha)
        {
            var wipe = Assets.Get<Texture>(AssetType.TexWipe);
            var t1 = Assets.Get<Texture>(AssetType.TexSplash1);
            var t2 = Assets.Get<Texture>(AssetType.TexSplash2);
            // Draws nothing until all three textures are available. Alpha scales the white tint so
            // the image follows the transition's fade.
            if (t1 != null && t2 != null && wipe != null)
            {
                batch.Crossfade(t1, t2, wipe, t, viewport, Color.White * alpha);
            }
        }

        public override void Render(SpriteBatch batch) { }

        public override Transition DefaultTransitionIn => new FadeTransition(false, 0.5);
        public override Transition DefaultTransitionOut => new FadeTransition(true, 0.5) { TransitionPauseTime = TimeSpan.FromSeconds(0.5) };
        public override Color? ClearColor => Color.Transparent;

        bool finished;
        TweenSequence sequence;
        float t;
    }
}
