/*
 * Shows a full-screen title card of text over a stage backdrop, then hands control to a following
 * mode or to the overworld. The card ends in one of two ways: any input handler except OpenUrl
 * fires, or Update sees 3.5 seconds of real time pass since its first frame. Both paths meet in
 * Finish, whose finished flag makes the mode switch happen once. The static strings are texts that
 * can be passed in as the card's text. ExitToOverworld must be set before the card ends, because
 * it picks the exit route.
 */
using System;
using Franca;
using Franca.Localization;

namespace RalsaFen
{
    public class ActScreen : Mode
    {
        [Localizable(false, "Shown before start of Yuzu's playthough/start of game")]
        public static string Act1Text = "Act 1\nYuzu's grand adventure";

        [Localizable(false, "Shown before start of Kiri's playthough (middle of game)")]
        public static string Act2Text = "Act 2\nKiri's bad year";

        [Localizable(false, "Shown before the final scene where Akko and Kiri kiss followed by credits with little vignettes")]
        public static string EpilogueText = "Epilogue\nA lovely evening";

        [Localizable(false, "Very last thing shown after credits at end of game, before going back to title screen")]
        public static string FinText = "~Fin~";

        /// <summary>
        /// Drawn centered over the whole screen, and it may hold line breaks, as the act strings
        /// do.
        /// </summary>
        string text;
        /// <summary>
        /// TimeSpan.Zero means the card has not updated yet. Update fills it on the first frame, so
        /// the 3.5 second timer counts from the first update rather than from construction.
        /// </summary>
        TimeSpan startTime;
        /// <summary>
        /// The mode switched to when ExitToOverworld is false.
        /// </summary>
        Mode nextMode;

        public ActScreen(Container parent, Mode nextMode, string text)
            : base(parent)
        {
            System.Console.WriteLine("Creating 'ActScreen' mode with text '" + text + "'");

            this.nextMode = nextMode;
            this.text = text;
        }

        public override void Start()
        {
            System.Console.WriteLine("Starting 'ActScreen' mode");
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
        /// URL requests are consumed without ending the card, unlike every other input handler in
        /// this class.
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
        /// Guards against a second mode switch when the timer and an input, or two inputs, both
        /// reach Finish.
        /// </summary>
        bool finished = false;

        void Finish()
        {
            // Runs on every call, including repeat calls after the switch has already happened.
            Core.GameState.Player = PlayerState.YuzuFox;
            
            if (!finished)
            {
                // The overworld route ignores nextMode entirely.
                if (ExitToOverworld)
                    Parent.EnterOverworld();
                else
                    Parent.ChangeMode(nextMode);

                finished = true;
            }
        }

        public override Transitions.Transition DefaultTransitionIn
        {
            get { return new Transitions.FadeTransition(false, 1.5); }
        }

        public override Transitions.Transition DefaultTransitionOut
        {
            get
            {
                // Fades out over 1.5 seconds, with TransitionPauseTime also set to 1.5 seconds.
                return new Transitions.FadeTransition(true, 1.5)
                {
                    TransitionPauseTime = TimeSpan.FromSeconds(1.5)
                };
            }
        }

        public override void Update()
        {
            // Example: a first update at real time 10s stores 10s, and the card finishes on the
            // first update at or after 13.5s.
            if (startTime == TimeSpan.Zero)
                startTime = Time.Real;

            if (Time.Real - startTime >= TimeSpan.FromSeconds(3.5))
            {
                Finish();
            }
        }

        public override void Render(SpriteBatch batch)
        {
            var crowd = Assets.Get<Texture>(AssetType.KabukiCrowd);
            var curtain = Assets.Get<Texture>(AssetType.KabukiCurtains);

            // The backdrop is skipped if either texture is missing, but the text below is still
            // drawn.
            if(crowd != null && curtain != null)
            {
                batch.Begin(BatchSortMode.Deferred, TextureFilter.Linear, TextureWrap.Clamp);

                // The crowd is aligned to the bottom edge: with a 720 pixel screen and a 200 pixel
                // texture it is drawn at y 520.
                batch.Draw(crowd,
                    new Vector2(0, Core.ScreenHeight - crowd.Height), Color.White);

                batch.Draw(curtain,
                    new Vector2(0, 0), Color.White);

                batch.End();
            }

            MainFont.DrawInto(text, new Rectangle(0, 0, Core.ScreenWidth, Core.ScreenHeight),
                Core.Colors.TextColor, HAlign.Center, VAlign.Center, strokeColor: Core.Colors.TextStroke);
        }

        public override Color? ClearColor
        {
            get
            {
                return Color.Black;
            }
        }

        public bool ExitToOverworld
        {
            get;
            set;
        }
    }
}
