/*
 * Runs a preview mode that steps through every dialog sequence of a given list of scenes. For the
 * current scene it creates one instance of each non-abstract DialogSequence type nested in the
 * scene's class. It then hands them one at a time to a DialogManager. When the manager goes
 * inactive, Update starts the next sequence, and running past the last sequence moves on to the
 * next scene. Left and right jump a scene back or forward with wraparound, and the back button
 * leaves for the overworld or the title screen depending on fromInGame.
 */
using Franca;
using System.Collections.Generic;

using RalsaFen.Dialogue;
using RalsaFen.Scenes;
using RalsaFen.Transitions;
using System.Linq;

namespace RalsaFen
{
    public class DialogTester : Mode
    {
        /// <summary>
        /// scenes must not be empty, since scene navigation indexes into it with wraparound.
        /// </summary>
        public DialogTester(Container parent, List<Scene> scenes, bool fromInGame) : base(parent)
        {
            this.scenes = scenes;
            this.fromInGame = fromInGame;
            this.dialog = new DialogManager();
        }

        /// <summary>
        /// sceneIndex starts at -1, so this first NextScene lands on scene 0.
        /// </summary>
        public override void Start()
        {
            NextScene();
        }

        #region Input

        /// <summary>
        /// Mirror of NextScene that steps backward; from scene 0 it wraps to the last scene.
        /// </summary>
        void PrevScene()
        {
            sequenceIndex = -1;
            sceneIndex--;
            if (sceneIndex < 0)
                sceneIndex = scenes.Count - 1;
            curScene = scenes[sceneIndex];
            var seqTypes = curScene.GetType().GetNestedTypes()
                .Where(t => typeof(DialogSequence).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            sequences = sequences ?? new List<DialogSequence>();
            sequences.Clear();
            foreach (var seqType in seqTypes)
            {
                sequences.Add((DialogSequence)System.Activator.CreateInstance(seqType, "Yuzu", false));
            }
            NextSequence();
        }

        void NextScene()
        {
            sequenceIndex = -1;
            sceneIndex++;
            if (sceneIndex >= scenes.Count)
                sceneIndex = 0;
            curScene = scenes[sceneIndex];
            // Reflection picks every non-abstract nested type that derives from DialogSequence.
            // Each one is built through a constructor taking a string and a bool, here given Yuzu
            // and false.
            var seqTypes = curScene.GetType().GetNestedTypes()
                .Where(t => typeof(DialogSequence).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            // The list is reused across scenes, and sequenceIndex -1 makes NextSequence start at
            // its first entry.
            sequences = sequences ?? new List<DialogSequence>();
            sequences.Clear();
            foreach (var seqType in seqTypes)
            {
                sequences.Add((DialogSequence)System.Activator.CreateInstance(seqType, "Yuzu", false));
            }
            NextSequence();
        }

        /// <summary>
        /// Advances within the current scene. Past the last sequence it moves to the next scene,
        /// which restarts at sequence 0.
        /// </summary>
        void NextSequence()
        {
            sequenceIndex++;
            if (sequenceIndex >= sequences.Count)
            {
                NextScene();
                return;
            }
            curSequence = sequences[sequenceIndex];
            dialog.StartSequence(curSequence, curScene);
        }

        #endregion

        #region GameInput

        public override bool Accept(GameInput e)
        {
            return dialog.Accept(e);
        }

        public override bool AltButton(bool held, GameInput e)
        {
            return dialog.AltButton(held, e);
        }

        public override bool Cancel(GameInput e)
        {
            return dialog.Cancel(e);
        }

        public override bool MainButton(bool held, GameInput e)
        {
            return dialog.MainButton(held, e);
        }

        public override bool MenuSpecial(GameInput e)
        {
            return dialog.MenuSpecial(e);
        }

        public override bool StartButton(GameInput e)
        {
            return dialog.StartButton(e);
        }

        /// <summary>
        /// Movement input is consumed and ignored; switching scenes goes through Navigate instead.
        /// </summary>
        public override bool Move(InputDirection dir, bool held, GameInput e)
        {
            return true;
        }

        public override bool OpenUrl(InputDevice device, GameInput e)
        {
            return dialog.OpenUrl(device, e);
        }

        /// <summary>
        /// Held repeats are swallowed, so one press leaves only once. When fromInGame is set it
        /// returns to the current overworld; otherwise it goes to the title screen.
        /// </summary>
        public override bool BackButton(GameInput e, bool held)
        {
            if (held)
                return true;
            if (fromInGame)
            {
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            }
            else
            {
                Core.Container.ChangeMode(new Titlescreen(Core.Container));
            }
            return true;
        }

        /// <summary>
        /// Left and right switch scenes, and other directions are consumed with no effect.
        /// </summary>
        public override bool Navigate(InputDirection dir, GameInput e)
        {
            if (dir == InputDirection.Left)
                PrevScene();
            if (dir == InputDirection.Right)
                NextScene();
            return true;
        }

        #endregion

        #region Update

        /// <summary>
        /// Starts the next sequence as soon as the current one ends, so the tester keeps cycling
        /// through all scenes without any input.
        /// </summary>
        public override void Update()
        {
            if (!dialog.IsActive)
            {
                NextSequence();
            }
            dialog.Update();
        }

        #endregion

        #region Render

        /// <summary>
        /// Clears to a fixed colour and draws the active dialog. It then draws the sequence's
        /// LocalizableClassOrderAttribute OrderKey as a caption, followed by a key hint line. Any
        /// failure while reading the attribute is ignored, and the caption is simply left out.
        /// </summary>
        public override void Render(SpriteBatch batch)
        {
            batch.GraphicsDevice.Clear(Color.CornflowerBlue);

            // Draw dialog
            if (dialog.IsActive)
                dialog.Render(batch);

            // Draw seq name
            if (curSequence != null)
            {
                try
                {
                    var attr = curSequence.GetType().GetAttribute<Franca.Localization.LocalizableClassOrderAttribute>(true);
                    if (attr != null)
                    {
                        var text = attr.OrderKey;
                        Core.MainFont.DrawInto(text, new Rectangle(0, 135, Core.ScreenWidth, 135),
                            Core.Colors.TextColor * 0.9f, HAlign.Center, VAlign.Center, 1, false, 0, -1, true, true, Core.Colors.TextStroke * 0.67f);
                    }
                }
                catch
                {

                }
            }

            Core.MainFont.DrawInto(
            ("[[LEFT]]Prev scene " +
            "[[RIGHT]]Next scene " +
            "[[SKIPSCENE]]Exit").ProcessBinds(),
                new Rectangle(0, 202, Core.ScreenWidth, 67),
                Core.Colors.TextColor * 0.9f, HAlign.Center, VAlign.Center, 1, false, 0, -1, true, true, Core.Colors.TextStroke * 0.67f);


        }

        #endregion

        /// <summary>
        /// Neither a transition in nor a transition out is used.
        /// </summary>
        public override Transition DefaultTransitionIn
        {
            get
            {
                return null;
            }
        }

        public override Transition DefaultTransitionOut
        {
            get
            {
                return null;
            }
        }

        public override Color? ClearColor
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// sceneIndex and sequenceIndex point into scenes and sequences; curScene and curSequence
        /// hold the entries at those positions.
        /// </summary>
        DialogManager dialog;
        List<Scene> scenes;
        List<DialogSequence> sequences;
        int sceneIndex = -1;
        int sequenceIndex;
        Scene curScene;
        DialogSequence curSequence;
        bool fromInGame;
    }
}
