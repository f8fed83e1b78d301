/*
 * Hosts a MiniGame as a mode, turning the mode's input callbacks into the polled and one-shot
 * input the game reads back through this class. The input handlers only record the latest
 * GameInput. Update then fires the menu-style actions (navigate, accept, cancel, menu 3) once
 * each, advances key repeat for every control and updates the game. Render draws the game and then
 * wipes the recorded control state, so GetInput reports only input that arrived since the last
 * Render. Start switches the host to a fixed 60 Hz step, Stop restores variable timing and stops
 * the game, and CloseMiniGame defers the pop to the next Update.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.GUI;
using RalsaFen.MiniGames;
using RalsaFen.Transitions;

namespace RalsaFen
{
    public class MiniGameMode : Mode, IMiniGameParent
    {
        /// <summary>
        /// Given this mode as its Parent in the constructor, which gives the game this instance as
        /// its IMiniGameParent.
        /// </summary>
        MiniGame game;
        SpriteBatch batch;
        /// <summary>
        /// Holds the latest input per control, reset to an empty GameInput on every Render, and
        /// polled by GetInput.
        /// </summary>
        Dictionary<Controls, GameInput> controlState;
        /// <summary>
        /// Holds one KeyRepeat per control, created once and kept across frames so repeat timing
        /// survives the per-frame clear.
        /// </summary>
        Dictionary<Controls, KeyRepeat> keyRepeat;

        public MiniGameMode(Container parent, MiniGame game)
            : base(parent)
        {
            this.game = game;
            // Must be set before the game can call GetInput, Batch or CloseMiniGame on this mode.
            this.game.Parent = this;

            this.controlState = new Dictionary<Controls, GameInput>();
            this.keyRepeat = new Dictionary<Controls, KeyRepeat>();
            // Fills both dictionaries so every control has an entry before the first Update.
            ClearControls();

            this.Alpha = 1;
        }

        public void CloseMiniGame()
        {
            // Only sets a flag. The pop itself happens at the start of the next Update, so the
            // current frame finishes normally.
            exiting = true;
        }

        /// <summary>
        /// One-shot menu inputs, each dispatched at most once per Update and then reset.
        /// </summary>
        GameInput accept, cancel, menu3;
        GameInput navLeft, navRight, navUp, navDown;

        bool exiting = false;

        #region Control Handling

        public override bool Accept(GameInput e)
        {
            accept = e;
            return true;
        }

        public override bool Cancel(GameInput e)
        {
            cancel = e;
            return true;
        }

        public override bool Navigate(InputDirection dir, GameInput e)
        {
            switch (dir)
            {
                case InputDirection.Left:
                    navLeft = e;
                    break;
                case InputDirection.Right:
                    navRight = e;
                    break;
                case InputDirection.Up:
                    navUp = e;
                    break;
                case InputDirection.Down:
                    navDown = e;
                    break;
            }
            return true;
        }

        public override bool MenuSpecial(GameInput e)
        {
            menu3 = e;
            return true;
        }

        public override bool AltButton(bool held, GameInput e)
        {
            controlState[Controls.Alt] = e;
            return true;
        }

        public override bool MainButton(bool held, GameInput e)
        {
            controlState[Controls.Main] = e;
            return true;
        }

        public override bool SpecialButton(bool held, GameInput e)
        {
            controlState[Controls.Special] = e;
            return true;
        }

        public override bool BackButton(GameInput e, bool held)
        {
            controlState[Controls.Back] = e;
            return true;
        }

        public override bool StartButton(GameInput e)
        {
            controlState[Controls.Start] = e;
            return true;
        }

        public override bool Move(InputDirection dir, bool held, GameInput e)
        {
            switch (dir)
            {
                case InputDirection.Down:
                    controlState[Controls.Down] = e;
                    break;
                case InputDirection.Up:
                    controlState[Controls.Up] = e;
                    break;
                case InputDirection.Left:
                    controlState[Controls.Left] = e;
                    break;
                case InputDirection.Right:
                    controlState[Controls.Right] = e;
                    break;
            }
            return true;
        }

		/// <summary>
		/// Replaces every control's input with an empty one, but only adds KeyRepeat entries that
		/// are missing, so existing repeat state is kept.
		/// </summary>
		void ClearControls()
        {
            foreach(Controls ctrl in ControlsExtensionMethods.ControlValues)
            {
                this.controlState[ctrl] = new GameInput();
            }

            foreach (Controls ctrl in ControlsExtensionMethods.ControlValues)
            {
                if(!keyRepeat.ContainsKey(ctrl))
                {
                    keyRepeat[ctrl] = new KeyRepeat();
                }
            }

			this.accept = new GameInput();
			this.cancel = new GameInput();
			this.menu3 = new GameInput();
            // All four get one new empty GameInput, and each is later reassigned on its own.
            this.navLeft = this.navRight = this.navUp = this.navDown = new GameInput();
        }

        #endregion

        #region Draw/Update

        public override void Render(SpriteBatch batch)
        {
            game.Render();
            game.EndRender();

            // Because clearing comes after drawing, a held control counts as pressed in the next
            // Update only if the input callbacks report it again first.
            ClearControls();
            
        }

        public override void Update()
        {
            if(exiting)
            {
                // Leaves the mode stack, and if nothing remains beneath, enters the title screen
                // so the host still has a mode.
                Parent.PopMode(stop: true);
                if(Parent.PeekMode() == null)
                {
                    Parent.ChangeMode(new Titlescreen(Parent));
                }
                return;
            }

            // Each one-shot input fires its game action and is then reset, so one recorded press
            // gives one action even if Update runs twice before the next Render.
            if (navLeft.HasInput())
            {
                game.Navigate(InputDirection.Left);
                navLeft = new GameInput();
            }
            if (navRight.HasInput())
            {
                game.Navigate(InputDirection.Right);
                navRight = new GameInput();
            }
            if (navUp.HasInput())
            {
                game.Navigate(InputDirection.Up);
                navUp = new GameInput();
            }
            if (navDown.HasInput())
            {
                game.Navigate(InputDirection.Down);
                navDown = new GameInput();
            }
            if (accept.HasInput())
            {
                game.Accept();
                accept = new GameInput();
            }
            if (cancel.HasInput())
            {
                game.Cancel();
                cancel = new GameInput();
            }
            if (menu3.HasInput())
            {
                game.Menu3();
                menu3 = new GameInput();
            }

            // A control with input feeds its KeyRepeat, and a control with none stops it;
            // IsKeyRepeat then reads the outcome back through LastResult.
            foreach(Controls ctrl in ControlsExtensionMethods.ControlValues)
            {
                KeyRepeat rep;
                if(keyRepeat.TryGetValue(ctrl, out rep))
                {
                    GameInput inp;
                    if(!controlState.TryGetValue(ctrl, out inp))
                    {
                        rep.Stop();
                    }
                    else if(inp.HasInput())
                    {
                        rep.TryInput(inp);
                    }
                    else
                    {
                        rep.Stop();
                    }
                }
            }
            
            // The game updates after this frame's inputs and repeats have been applied, so it sees
            // them in the same step.
            game.Update();
        }
        #endregion

        public override bool OpenUrl(InputDevice device, GameInput e)
        {
            return true;
        }
        #region IMiniGamePlatform
        /// <summary>
        /// Returns false for a control with no entry rather than throwing.
        /// </summary>
        public bool GetInput(Controls type)
        {
            GameInput inp;
            if(!controlState.TryGetValue(type, out inp))
            {
                return false;
            }
            return inp.HasInput();
        }

        public bool IsKeyRepeat(Controls type)
        {
            KeyRepeat rep;
            if(!keyRepeat.TryGetValue(type, out rep))
            {
                return false;
            }
            return rep.LastResult;
        }

        /// <summary>
        /// With depth false, only colour and stencil are cleared and the depth buffer is left as it
        /// is.
        /// </summary>
        public void Clear(Color color, bool depth)
        {
            if(!depth)
            {
                Parent.GraphicsDevice.Clear(color, ClearOptions.Target | ClearOptions.Stencil);
                return;
            }
            Parent.GraphicsDevice.Clear(color);
        }

        public void ClearDepth()
        {
            Parent.GraphicsDevice.Clear(ClearOptions.Depth);
        }
        #endregion

        public override void Start()
        {
            Parent.IsFixedTimeStep = true;
            // TicksPerSecond is 10,000,000, so integer division gives 166,666 ticks, about 16.67
            // ms per step.
            Parent.TimeStep = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            this.batch = new SpriteBatch(Parent.GraphicsDevice);
        }

        public override void Stop()
        {
            if (batch != null)
            {
                // Disposal errors are swallowed so that the timestep reset and game.Stop below
                // still run.
                try
                {
                    batch.Dispose();
                }
                catch
                { }
            }
            Parent.IsFixedTimeStep = false;
            game.Stop();
        }

        /// <summary>
        /// No transitions in or out, so the mini game appears and leaves at once.
        /// </summary>
        public override Transition DefaultTransitionIn
        {
            get { return null; }
        }

        public override Transition DefaultTransitionOut
        {
            get { return null; }
        }

        public SpriteBatch Batch
        {
            get { return batch; }
        }

        public override Color? ClearColor
        {
            get { return Color.Black; }
        }
    }
}
