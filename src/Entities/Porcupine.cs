/*
 * Enemy entity with the porcupine sprite that wanders through AIMeander, passing on a flipOnTouch
 * option read from its data, and decides how a stomp affects it from the vehicle and jump style.
 * GatherFields adds this type's fields to the list before passing it to the base.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class Porcupine : Entity
    {
        private bool flipOnTouch;
        
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Porcupine).GetFields(PubPrivInst)));
        }

        public Porcupine(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }

        public Porcupine(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.PorcupineSprite), data, pos)
        {
        }

        public override void SetProperties(JVal json)
        {
            // Defaults to true before the base reads the rest of the JSON; only a boolean
            // flipOnTouch value overrides it.
            flipOnTouch = true;
            base.SetProperties(json);

            if (json.ContainsKey("flipOnTouch"))
            {
                if (json["flipOnTouch"].IsBool)
                {
                    flipOnTouch = (bool) json["flipOnTouch"];
                }
            }
        }

        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            // With a Bootie, a slam gives Exploded and any other stomp gives Die; without one, a
            // spin jump gives Die and any other jump gives Hurt.
            var result = (eventInfo.Vehicle == VehicleType.Bootie) ?
                (eventInfo.IsBootieSlam ? StompResult.Exploded : StompResult.Die)
                : (eventInfo.JumpStyle == JumpStyle.Spin ? StompResult.Die : StompResult.Hurt);
            return result.ApplyDefaultEffects(this);
        }

        protected override BaseAI CreateAI() => new AIMeander(this, true, data) {
            FlipOnTouch = flipOnTouch
        };

        /// <summary>
        /// The clone is rebuilt from the same data at the current position.
        /// </summary>
        protected override Entity _Clone() => new Porcupine(ID, data, new Vector2(X, Y));

        public override bool ApplyMovementPhysics => false;

        public override int Points => 75;
    }
}
