/*
 * DummyItem is an inert PowerUp: it has no AI, ignores collision, gravity and physics, reports no
 * inventory item type, and PickedUp returns false, so a player cannot collect it.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class DummyItem : PowerUp
    {
        public DummyItem(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public DummyItem(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.AirPowerUpSprite), data, pos)
        {
            CanCollide = false;
            GravityScalar = 0;
            ApplyPhysics = false;
        }

        public override bool PickedUp(Player player)
        {
            return false;
        }

        protected override BaseAI CreateAI()
        {
            return null;
        }

        protected override Entity _Clone()
        {
            return new DummyItem(ID, data, new Vector2(X, Y));
        }

        public override InventoryItems ItemType
        {
            get
            {
                return InventoryItems.None;
            }
        }
    }
}
