/*
 * A path-following carp enemy worth 150 points. Its AIFollowPath moves it, and both general
 * physics and movement physics are off.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class CarpPath : Entity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(CarpPath).GetFields(PubPrivInst)));
        }

        /// <summary>
        /// Turns the placement area into a position with PositionFromArea, then uses the position
        /// constructor.
        /// </summary>
        public CarpPath(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public CarpPath(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.CarpSprite), data, pos) {
            ApplyPhysics = false;
            // The "path-carp" palette is applied only when Pal is still the default after base
            // construction, so a palette already set there is kept.
            if (Pal == default(Palette)) {
                Pal = Palette.GetPalette("path-carp");
            }
        }

        protected override BaseAI CreateAI() {
            return new AIFollowPath(this, true);
        }

        /// <summary>
        /// The clone is rebuilt from ID, data and the current X and Y.
        /// </summary>
        protected override Entity _Clone() {
            return new CarpPath(ID, data, new Vector2(X, Y));
        }
        public override bool ApplyMovementPhysics => false;
        public override int Points => 150;
    }
}
