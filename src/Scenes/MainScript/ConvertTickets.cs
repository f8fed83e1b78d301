/*
 * A scene with no scripted actions whose only effect comes in OnFinish: when the current mode is a
 * Game, it asks that game to convert tickets. CanSkip and CanSuppress both return false, and
 * IsEmpty returns true.
 */
using RalsaFen.Scenes.Actions;
using RalsaFen.Scenes.MainScript;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Converts the collected tickets once the scene finishes.
    /// </summary>
    public class ConvertTickets : Scene
    {
        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
        }

        /// <summary>
        /// Nothing happens when the current mode is not a Game.
        /// </summary>
        protected override void OnFinish()
        {
            if(Core.CurrentMode is Game game)
            {
                game.ConvertTickets();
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
                return true;
            }
        }
    }
}
