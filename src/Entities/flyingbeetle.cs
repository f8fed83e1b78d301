/*
 * A flying enemy whose AIFlyer takes its axis and swing size from the map data keys flyVertical
 * and flyDistance. It ignores movement physics and is worth 250 points.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
    public class FlyingBeetle : Entity
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(FlyingBeetle).GetFields(PubPrivInst)));
        }

        public FlyingBeetle(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public FlyingBeetle(int id, JVal data, Vector2 pos) : base(id,
                                                                   Assets.Get<ISprite>(AssetType.FlyingBeetleSprite),
                                                                   data, pos)

        {

        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            if (json.ContainsKey("flyVertical") && json["flyVertical"].IsBool)
            {
                flyVertical = (bool)json["flyVertical"];
            }

            if (json.ContainsKey("flyDistance") && json["flyDistance"].IsNumber)
            {
                flyDistance = (double)json["flyDistance"];
            }

        }

        protected override BaseAI CreateAI()
        {
            // Unset keys leave the fields at false and 0, giving horizontal flight with a distance
            // of 0, so AIFlyer keeps the beetle at its start position; AIFlyer's default of 5
            // never applies because a value is always passed.
            return new AIFlyer(this, flyVertical, flyDistance);
        }

        protected override Entity _Clone()
        {
            return new FlyingBeetle(ID, data, new Vector2(X, Y));
        }

        public override bool ApplyMovementPhysics => false;

        private bool flyVertical;
        private double flyDistance;

        public override int Points => 250;
    }
}
