/*
 * Runs a meandering beetle enemy that, when stomped without exploding, switches to a flattened
 * dying state instead of the default stomp effects. The flattened state shows the crouching frame
 * and keeps animating while a 1.5 second game-time coroutine runs as its death routine.
 * SetProperties reads flipOnTouch, and CreateAI then hands it to the AIMeander it builds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Coroutines;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    #region Beetle

    public class Beetle : Entity {

        bool flattened;
        bool flipOnTouch;

        /// <summary>
        /// Appends this class's own fields to the list before the base appends its fields, so
        /// flattened and flipOnTouch are collected along with the inherited ones.
        /// </summary>
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Beetle).GetFields(Entity.PubPrivInst)));
        }

        public Beetle(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {
        }

        public Beetle(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.BeetleSprite), data, pos) {
        }

        public override void SetProperties(JVal json) {
            // Reset to the default on every call, so reapplying JSON that lacks the key does not
            // keep a value from an earlier call.
            flipOnTouch = true;
            base.SetProperties(json);
            if (json.ContainsKey("flipOnTouch")) {
                if (json["flipOnTouch"].IsBool) {
                    flipOnTouch = (bool)json["flipOnTouch"];
                }
            }
        }
        public override void Update() {
            // A flattened, dying beetle is animated here before the base update runs.
            if (Dying && flattened) {
                Animate();
            }
            base.Update();
        }
        protected override ISpriteFrame GetTex() {
            if (Dying && flattened) {
                return Sprite.GetCrouching(animState, Carrying);
            }
            return base.GetTex();
        }
        public override StompResult Stomped(StompEventInfo eventInfo) {
            var res = eventInfo.DefaultEnemyStompResult();
            // An explosion takes the default effects and skips the flattened death entirely.
            if (res == StompResult.Exploded) {
                return res.ApplyDefaultEffects(this);
            }
            // The flattened death replaces any death coroutine and turns gravity fully on, so the
            // squashed body settles.
            this.deathCo = Coroutine.Create<int>(Flattened(), false);
            Dying = true;
            flattened = true;
            GravityScalar = 1;
            return res;
        }
        /// <summary>
        /// The start time is taken on the first resume, because the iterator body runs lazily; it
        /// yields 1 each step until 1.5 seconds of game time have passed.
        /// </summary>
        IEnumerable<int> Flattened() {
            TimeSpan time = Time.Game;
            while (Time.Game - time < TimeSpan.FromSeconds(1.5)) {
                yield return 1;
            }
        }
        protected override BaseAI CreateAI() {
            return new AIMeander(this, true, data) { FlipOnTouch = flipOnTouch };
        }
        protected override Entity _Clone() {
            return new Beetle(ID, data, new Vector2(X, Y));
        }
        #region overrides
        public override bool ApplyMovementPhysics {
            get {
                return false;
            }
        }
        public override int Points {
            get {
                return 75;
            }
        }
        #endregion
    }
    #endregion
}
