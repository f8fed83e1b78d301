/*
 * A path-following flying beetle enemy worth 250 points. AIFollowPath moves it, and both physics
 * flags are off.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class FlyingBeetlePath : Entity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(FlyingBeetlePath).GetFields(PubPrivInst)));
        }

        /// <summary>
        /// Turns the area into a position and uses the position constructor.
        /// </summary>
        public FlyingBeetlePath(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public FlyingBeetlePath(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.FlyingBeetleSprite), data, pos) {
            ApplyPhysics = false;
            // "path-beetle" is used only when no non-default palette was set by construction.
            if (Pal == default(Palette)) {
                Pal = Palette.GetPalette("path-beetle");
            }
        }

        protected override BaseAI CreateAI() {
            return new AIFollowPath(this, true);
        }

        /// <summary>
        /// The clone is rebuilt from ID, data and the current position.
        /// </summary>
        protected override Entity _Clone() {
            return new FlyingBeetlePath(ID, data, new Vector2(X, Y));
        }
        public override bool ApplyMovementPhysics => false;
        public override int Points => 250;
    }
}
