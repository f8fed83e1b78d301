/*
 * Tanuki ninja enemy entity: it uses the tanuki ninja sprite, runs AITanuki, opts out of movement
 * physics, and animates at a fixed rate while on the ground.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class Tanuki : Entity
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Tanuki).GetFields(PubPrivInst)));
        }

        public Tanuki(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public Tanuki(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.TanukiNinjaSprite), data,
            pos)
        {
        }

        protected override BaseAI CreateAI() => new AITanuki(this);

        protected override Entity _Clone() => new Tanuki(ID, data, new Vector2(X, Y));

        public override bool ApplyMovementPhysics => false;

        public override void Animate()
        {
            // On the ground the frame advances by 2.5 per second (0.25 × 10) times animSpeed; in
            // the air the base animation applies.
            if (OnGround) frame += 0.25 * Time.GameElapsed.TotalSeconds * 10.0 * animSpeed;
            else base.Animate();
        }
    }
}
