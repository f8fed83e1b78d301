/*
 * Foreground counterpart of ToriBg: it draws in the Foreground order, has no physics volume and no
 * AI, and sits a quarter tile right of its spawn point (left when flip is set). It picks the
 * end-level sprite whenever endLevel holds any boolean.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class ToriFg : TileEntity
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(ToriFg).GetFields(PubPrivInst)));
        }

        private static Vector2 OffsetPosition(Vector2 pos, JVal data)
        {
            bool mirror = false;
            if (data.IsObject)
            {
                if (data.ContainsKey("flip"))
                {
                    if (data["flip"].IsBool) mirror = (bool) data["flip"];
                }
            }

            // For example, (10,5) becomes (10.25,5), or (9.75,5) with flip.
            return pos + new Vector2(0.25, 0) * (mirror ? new Vector2(-1, 0) : new Vector2(1, 0));
        }

        private static AssetType GetSpriteType(JVal data)
        {
            if (data.IsObject)
            {
                if (data.ContainsKey("endLevel"))
                {
                    if (data["endLevel"].IsBool) return AssetType.ToriEndFgSprite;
                }
            }

            return AssetType.ToriFgSprite;
        }

        public ToriFg(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public ToriFg(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(GetSpriteType(data)), data,
            OffsetPosition(pos, data), SpriteDrawOrder.Foreground)
        {
            // Set after the base constructor runs, so the inherited GetPhysicsVolume returns an
            // empty rectangle.
            HasPhysicsVolume = false;
        }

        /// <summary>
        /// Subtracts the flip offset from the current position before the constructor adds it
        /// again, so the clone lands in the same place.
        /// </summary>
        protected override Entity _Clone() => new ToriFg(ID, data, new Vector2(X, Y) - OffsetPosition(Vector2.Zero, data));

        protected override BaseAI CreateAI() => null;

        public override bool ApplyMovementPhysics => false;
    }
}
