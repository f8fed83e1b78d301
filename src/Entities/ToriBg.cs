using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    /// <summary>
    /// Background half of a gate; the matching ToriFg is drawn in front of entities.
    /// </summary>
    public class ToriBg : TileEntity
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(ToriBg).GetFields(PubPrivInst)));
        }

        /// <summary>
        /// Shifts the spawn point half a tile left, or half a tile right when "flip" is true. A
        /// non-bool "flip" counts as false.
        /// </summary>
        private static Vector2 OffsetPosition(Vector2 pos, JVal data)
        {
            var mirror = false;
            if (data.IsObject)
            {
                if (data.ContainsKey("flip"))
                {
                    if (data["flip"].IsBool) mirror = (bool) data["flip"];
                }
            }

            // The multiply is component-wise, so only X is shifted: (-0.5, 0) * (-1, 0) gives +0.5
            // when mirrored.
            return pos + new Vector2(-0.5, 0) * (mirror ? new Vector2(-1, 0) : new Vector2(1, 0));
        }

        private static AssetType GetSpriteType(JVal data)
        {
            if (data.IsObject)
            {
                // Any bool value of "endLevel", false included, selects the end-level sprite; only
                // its presence as a bool matters.
                if (data.ContainsKey("endLevel"))
                {
                    if (data["endLevel"].IsBool) return AssetType.ToriEndBgSprite;
                }
            }

            return AssetType.ToriBgSprite;
        }

        public ToriBg(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public ToriBg(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(GetSpriteType(data)), data,
            OffsetPosition(pos, data))
        {
        }

        /// <summary>
        /// A 3x2 solid block near the top of the sprite, shifted 6 - 2/16 units up. Unmirrored it
        /// spans to X+2.5, mirrored to X+0.5.
        /// </summary>
        public override RectangleF GetPhysicsVolume(Entity physicsTarget) =>
            new(Mirror ? X + 0.5 - 3 : X - 0.5, Y - 6 + 2.0 / Core.TileSize, 3, 2);

        /// <summary>
        /// X and Y already carry the flip offset, so it is taken out before OffsetPosition applies
        /// it again.
        /// </summary>
        protected override Entity _Clone() => new ToriBg(ID, data, new Vector2(X, Y) - OffsetPosition(Vector2.Zero, data));

        protected override BaseAI CreateAI() => null;

        public override bool ApplyMovementPhysics => false;
    }
}
