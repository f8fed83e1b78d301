/*
 * Sets the Oni entity to its intro type before activating it, in a scene that has no script steps
 * and cannot be skipped or suppressed.
 */
using RalsaFen.Entities;
using RalsaFen.Sprites;
using System.Collections.Generic;

namespace RalsaFen.Scenes
{
    public class IntroOniFightSetup : Scene
    {
        public override void Setup()
        {
            var oni = (Oni)Character.GetEntity("Oni", true);

            oni.Type = OniType.Intro;

            oni.Activate();
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
        }

        public override bool CanSuppress => false;

        public override bool CanSkip => false;

        public override bool IsEmpty => true;
    }
}
