/*
 * A static wagon tile that works as a platform, with no drop shadow. Its solid area is a thin
 * strip that GetPhysicsVolume places relative to the wagon's position and its Mirror flag.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class CatWagon : TileEntity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(CatWagon).GetFields(PubPrivInst)));
        }

        public CatWagon(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public CatWagon(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.CatWagonSprite), data, pos) {
            CanMirror = false;
            // Together with HasPhysicsVolume, this makes the strip from GetPhysicsVolume something
            // other entities can stand on.
            IsPlatform = true;
            HasPhysicsVolume = true;
            HasDropShadow = false;
        }
        /// <summary>
        /// Returns a strip 2.5 wide and 0.375 tall with its top at Y - 2.375, so its bottom sits at
        /// Y - 2. Unmirrored it spans X - 1 to X + 1.5; mirrored it spans X - 1.5 to X + 1.
        /// </summary>
        public override RectangleF GetPhysicsVolume(Entity physicsTarget) {
            if (Mirror) {
                return new RectangleF(X - 1.5, Y - 2.375, 2.5, 0.375);
            } else {
                return new RectangleF(X - 1, Y - 2.375, 2.5, 0.375);
            }
        }

        protected override BaseAI CreateAI() {
            return null;
        }
        protected override Entity _Clone() {
            return new CatWagon(ID, data, new Vector2(X, Y));
        }

        public override bool ApplyMovementPhysics => false;
    }
}
