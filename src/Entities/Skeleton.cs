/*
 * Runs a meandering skeleton whose AISkeleton wraps an AIMeander. A stomp explodes it only for a
 * Bootie slam or a spin jump. Any other stomp hurts and notifies the AI, and IsEnemy then follows
 * the AI's IsHarmless state.
 */
using System.Collections.Generic;
using System.Reflection;
using Coroutines;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    #region Skeleton

    public class Skeleton : Entity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Skeleton).GetFields(Entity.PubPrivInst)));
        }

        public Skeleton(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {

        }

        bool flipOnTouch;

        public Skeleton(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.SkeletonSprite), data, pos) {
            animSpeed = 1.5;
        }

        public override void SetProperties(JVal json) {
            // Reset to the default on every call, so reapplying JSON that lacks the key does not
            // keep an older value.
            flipOnTouch = true;
            base.SetProperties(json);
            if (json.ContainsKey("flipOnTouch")) {
                if (json["flipOnTouch"].IsBool) {
                    flipOnTouch = (bool)json["flipOnTouch"];
                }
            }
        }
        public override StompResult Stomped(StompEventInfo eventInfo) {
            // On a Bootie, a slam explodes and any other stomp hurts. Without a Bootie, a spin
            // jump explodes and any other jump hurts.
            var res = eventInfo.Vehicle == VehicleType.Bootie ? (eventInfo.IsBootieSlam ? StompResult.Exploded : StompResult.Hurt) : (eventInfo.JumpStyle == RalsaFen.Entities.JumpStyle.Spin ? StompResult.Exploded : StompResult.Hurt);
            if (res == StompResult.Exploded) {
                return res.ApplyDefaultEffects(this);
            }
            ((AISkeleton)this.AI).Stomped();
            // After a non-exploding stomp the AI has been told; the skeleton itself is not killed
            // here.
            return res;
        }
        protected override BaseAI CreateAI() {
            return new AISkeleton(this, new AIMeander(this, false, data) { FlipOnTouch = flipOnTouch });
        }
        protected override Entity _Clone() {
            return new Skeleton(ID, data, new Vector2(X, Y));
        }
        #region overrides
        public override bool ApplyMovementPhysics {
            get {
                return false;
            }
        }
        public override int Points {
            get {
                return 125;
            }
        }
        public override bool IsEnemy {
            get {
                // Before an AI exists, the skeleton counts as an enemy.
                if (AI == null) {
                    return true;
                }
                return !((AISkeleton)AI).IsHarmless;
            }
        }
        #endregion
    }
    #endregion
}
