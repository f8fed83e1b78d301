using RalsaFen.Scenes.Actions;
using RalsaFen.Scenes.MainScript;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Opens the arcade machine UI.
    /// 
    /// While Yuzu carries Kyo's letter, the letter delivery scene plays instead.
    /// </summary>
    public class OpenArcade : Scene
    {
        /// <summary>
        /// Whether the scene delivers Kyo's letter instead of opening the arcade.
        /// </summary>
        private bool isKyosLetter;

        public override void Setup()
        {
            // The letter scene plays only between getting the letter and delivering it.
            if(Core.GameState != null && Core.GameState.HasFlag("Obtained Kyo's letter")
                && !Core.GameState.HasFlag("Delivered Kyo's letter"))
            {
                isKyosLetter = true;
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            if(isKyosLetter)
            {
                // The delivery scene is played inline, including its own Setup and Finish, while
                // this scene stays the one that is running.
                var scene = new YuzuDeliversSamuraisLetterToKyo();
                scene.Setup();
                foreach(var action in scene.Script())
                {
                    yield return action;
                }
                scene.Finish();
            }
        }

        /// <summary>
        /// This opens the arcade UI.
        /// </summary>
        protected override void OnFinish()
        {
            // The arcade menu is not opened in the same visit as a letter delivery.
            if(isKyosLetter)
            {
                return;
            }

            if(Core.CurrentMode is Game game)
            {
                game.OpenArcadeMenu();
            }
        }

        public override bool CanSkip
        {
            get
            {
                return false;
            }
        }

        public override bool CanSuppress
        {
            get
            {
                return false;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // The scene counts as not empty only when it has the letter scene to play.
                return !isKyosLetter;
            }
        }
    }
}
