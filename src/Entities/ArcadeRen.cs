/*
 * A non-enemy actor using the arcade sprite, named "Ren", with no AI, movement physics on and no
 * point value.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class ArcadeRen : Entity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            // Adds this class's reflected fields, as selected by PubPrivInst, to the list, then
            // lets the base class add its own.
            return base.GatherFields(fields.Add(typeof(ArcadeRen).GetFields(PubPrivInst)));
        }

        public ArcadeRen(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public ArcadeRen(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.TanukiArcadeSprite), data, pos) {
            ActorName = "Ren";
            // Writing 1 / 4d forces floating-point division and gives 0.25; 1 / 4 would be integer
            // division and give 0.
            animSpeed = 1 / 4d;
        }

        protected override BaseAI CreateAI() {
            return null;
        }
        protected override Entity _Clone() {
            // The clone is rebuilt only from ID, data and the current position.
            return new ArcadeRen(ID, data, new Vector2(X, Y));
        }
        public override bool ApplyMovementPhysics => true;
        public override int Points => 0;
        public override bool IsEnemy => false;
    }
}
