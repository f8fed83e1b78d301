using System.Collections.Generic;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// The first part of the Oni crisis. Its lines are not part of this source, so it plays no
    /// actions; when it ends the story goes on in the cave with part 2.
    /// </summary>
    public class CutsceneOniCrisispt1 : Scene
    {
        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
        }

        protected override void OnFinish()
        {
            ChangeScene(Assets.Get<Map>(AssetType.MapOniCaveInside), new CutsceneOniCrisispt2inthecave());
        }
    }
}
