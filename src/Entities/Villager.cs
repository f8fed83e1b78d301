/*
 * A non-enemy villager worth no points, with no AI or movement physics, whose sprite comes from
 * its type and whose flee direction comes from level JSON.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class Villager : Entity
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Villager).GetFields(PubPrivInst)));

        public Villager(int id, JVal data, RectangleF area, VillagerType type)
            : this(id, data, PositionFromArea(area), type)
        { }

        /// <summary>
        /// The sprite is Villager1Sprite offset by the VillagerType's integer value, so the
        /// villager sprite assets must follow the order of VillagerType.
        /// </summary>
        public Villager(int id, JVal data, Vector2 pos, VillagerType type)
            : base(id, Assets.Get<ISprite>(AssetType.Villager1Sprite + (int)type), data, pos)
        {
            VillagerType = type;
            animSpeed = 0.5;
        }

        public Villager(int id, JVal data, Vector2 pos)
            : this(id, data, pos, VillagerType.Human1)
        { }

        public VillagerType VillagerType;
        public InputDirection FleeDirection;

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            if (json.ContainsKey("flee"))
            {
                // A string value is trimmed and parsed ignoring case, and if parsing throws,
                // FleeDirection keeps its current value. A missing or non-string flee falls back
                // to Left.
                if (json["flee"].IsString)
                {
                    try
                    {
                        FleeDirection = EnumHelper.Parse<InputDirection>(((string)json["flee"]).Trim(), true);
                    }
                    catch { }
                }
                else
                {
                    FleeDirection = InputDirection.Left;
                }
            }
            else
            {
                FleeDirection = InputDirection.Left;
            }
        }

        protected override BaseAI CreateAI() => null;
        protected override Entity _Clone() => new Villager(ID, data, new Vector2(X, Y), VillagerType);
        public override bool ApplyMovementPhysics => false;
        public override int Points => 0;
        public override bool IsEnemy => false;
    }
}
