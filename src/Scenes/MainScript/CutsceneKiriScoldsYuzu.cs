using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Named only in the scene list in Scene.cs; its lines are not part of this source, so it
    /// plays no actions and ends at once, leaving the player where the map put them.
    /// </summary>
    public class CutsceneKiriScoldsYuzu : Scene
    {
        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
        }
    }
}
