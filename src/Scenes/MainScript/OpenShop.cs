/*
 * A scene with no script that, on finish, opens the shop menu through the current Game; if the
 * mode is not a Game, nothing opens. CanSkip and CanSuppress return false, and IsEmpty returns
 * true.
 */
using RalsaFen.Scenes.Actions;
using RalsaFen.Scenes.MainScript;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// This opens the shop UI.
    /// </summary>
    public class OpenShop : Scene
    {
        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
        }

        protected override void OnFinish()
        {
            if(Core.CurrentMode is Game game)
            {
                game.OpenShopMenu();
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
