using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public partial class Crane
    {
        /// <summary>
        /// The claw draws over the player and its backing in the pass before the player, so the
        /// default draw order holds both passes.
        /// </summary>
        public Crane(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.CraneSprite), data, pos, SpriteDrawOrder.BeforePlayer | SpriteDrawOrder.Foreground)
        {
            this.craneSprite = this.Sprite;
            this.bgSprite = Assets.Get<ISprite>(AssetType.CraneBgSprite);
        }
    }
}
