/*
 * Prepares the final boss fight. Whichever of Yuzu and Kiri is not being played is shown injured,
 * drawn under blocks and removed from physics, collision and death; an active Kiri spawns a minion
 * instead. Akko is frozen the same way but keeps the current sprite. The Oni is set to its
 * final-boss type and then activated.
 */
using RalsaFen.Entities;
using RalsaFen.Sprites;
using System.Collections.Generic;

namespace RalsaFen.Scenes
{
    public class FinalFightSetup : Scene
    {
        public override void Setup()
        {
            var yuzu = Yuzu.GetEntity();

            if (Core.GetActivePlayer() != PlayerType.Yuzu)
            {
                yuzu.CanBeKilled = false;
                yuzu.ApplyPhysics = false;
                yuzu.CanCollide = false;
                yuzu.SetSprite(Assets.Get<ISprite>(AssetType.YuzuInjuredSprite));
                yuzu.DrawOrder = SpriteDrawOrder.UnderBlocks;
            }

            var kiri = Kiri.GetEntity() as Kiri;

            if (Core.GetActivePlayer() != PlayerType.Kiri)
            {
                kiri.CanBeKilled = false;
                kiri.ApplyPhysics = false;
                kiri.CanCollide = false;
                kiri.SetSprite(Assets.Get<ISprite>(AssetType.KiriInjuredSprite));
                kiri.DrawOrder = SpriteDrawOrder.UnderBlocks;
            }
            else
            {
                kiri.SpawnMinion(true, true, true);
            }

            var akko = Akko.GetEntity();
            akko.CanBeKilled = false;
            akko.ApplyPhysics = false;
            akko.CanCollide = false;

            akko.DrawOrder = SpriteDrawOrder.UnderBlocks;

            var oni = (Oni)Character.GetEntity("Oni", true);

            // The type is set before Activate, so activation uses the final-boss variant.
            oni.Type = OniType.FinalBoss;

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
