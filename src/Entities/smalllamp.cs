/*
 * A pooled, carriable light source that falls under physics, cannot be killed, has no AI and
 * always respawns instantly. It uses a friction of 3.5, and releasing it applies the default kick
 * momentum from whichever entity let go. It never walks off the side of the world.
 */
using Franca;
using RalsaFen.Sprites;
using RalsaFen.Maps;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
    [PooledEntityType(8)]
    public class SmallLamp : Entity, ICarriable
    {

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(SmallLamp).GetFields(PubPrivInst)));
        }

        public SmallLamp(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public SmallLamp(int id, JVal data, Vector2 pos) : base(id,
                                                                Assets.Get<ISprite>(AssetType.SmallLampSprite),
                                                                data, pos)

        {
            ApplyPhysics = true;
            CanBeKilled = false;
            IsLight = true;
            Friction = 3.5f;
            AlwaysInstantRespawn = true;
        }

        protected override BaseAI CreateAI()
        {
            return null;
        }

        protected override Entity _Clone()
        {
            return new SmallLamp(ID, data, new Vector2(X, Y));
        }

        public void ReleasedBy(Entity ent)
        {
            this.ApplyDefaultKickMomentum(ent);
        }

        public override bool ApplyMovementPhysics => true;
        public override bool IsEnemy => false;
        public bool IsCarriable => true;

        public override bool WalkOffSideOfWorld => false;
    }
}
