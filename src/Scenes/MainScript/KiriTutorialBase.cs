/*
 * An empty scene: Script yields nothing, CanSkip and CanSuppress both return false, and IsEmpty
 * returns true. It adds no Setup or OnFinish behaviour of its own.
 */
using RalsaFen.Scenes.Actions;
using RalsaFen.Scenes.MainScript;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    public class KiriTutorialBase : Scene
    {
        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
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
