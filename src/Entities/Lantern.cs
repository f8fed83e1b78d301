/*
 * Runs a light-emitting ambush enemy. AIAmbush wraps an AIHop and calls BeginAmbush and EndAmbush,
 * which speed up the animation with a click sound and then switch to moving frames. On death,
 * Update shrinks the light linearly to zero over 8/60 s of game time. CanFinishDeathFade holds the
 * death fade until the light width reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Coroutine = Coroutines.Coroutine;
using Franca;
using Franca.Audio;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    #region Lantern

    public class Lantern : Entity {
        private const double lightExtinguishSeconds = 8.0 / 60;
        /// <summary>
        /// Added to the position only when cloning.
        /// </summary>
        static readonly Vector2 initialOffset = new Vector2(0.0, -0.25);

        bool moving;
        TimeSpan deathTime;
        SizeF deathLightSize;
        bool stealthImmune;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Lantern).GetFields(Entity.PubPrivInst)));
        }

        public Lantern(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {
        }

        public Lantern(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.LanternMonsterSprite), data, pos) {
            GravityScalar = 0.5;
            
            IsLight = true;
            // The light is 5.5 by 5.5.
            LightSize = new SizeF(2.75 * 2.0, 2.75 * 2.0);
        }

        public override void SetProperties(JVal json) {
            base.SetProperties(json);

            if (json.ContainsKey("stealthImmune")) {

                if (json["stealthImmune"].IsBool) {
                    stealthImmune = (bool)json["stealthImmune"];
                }

            }
        }

        public override void ResetAnimation() {
        }

        public static void BeginAmbush(Entity ent, AIAmbush ambushAI) {
            // Both callbacks ignore any entity that is not a Lantern.
            if (!(ent is Lantern entity)) {
                return;
            }

            entity.animSpeed = 0.75;
            Audio.PlaySound(AssetType.SfxClick, 2, 0.5);
        }

        public void EndAmbush(Entity ent, AIAmbush ambushAI) {
            if (!(ent is Lantern entity)) {
                return;
            }

            entity.moving = true;
        }

        protected override ISpriteFrame GetTex() {
            if (!moving) {
                return base.GetTex();
            } else {
                return Sprite.GetMoving(animState, Carrying);
            }
        }

        public override void Die(bool fade) {
            base.Die(fade);
            deathTime = Time.Game;
            // The time and size at death are the start point for the light shrink in Update.
            deathLightSize = LightSize;
        }

        public override void Update() {
            base.Update();

            // Fade out light on death
            if (Dying) {
                // At 4/60 s after death, progress is 0.5, so a 5.5 by 5.5 light is 2.75 by 2.75.
                var extinguishProgress = Calc.Clamp((Time.Game - deathTime).TotalSeconds / lightExtinguishSeconds, 0.0, 1.0);
                LightSize = new SizeF(
                    Calc.Lerp(deathLightSize.Width, 0.0, extinguishProgress),
                    Calc.Lerp(deathLightSize.Height, 0.0, extinguishProgress));
            }
        }

        /// <summary>
        /// Keeps the dying entity around until its light is fully gone.
        /// </summary>
        protected override bool CanFinishDeathFade() {
            return LightSize.Width <= 0.0;
        }

        protected override BaseAI CreateAI() {
            return new AIAmbush(this, new AIHop(this, stealthImmune, true, 0.5, 15), BeginAmbush, EndAmbush, stealthImmune);
        }

        protected override Entity _Clone() {
            return new Lantern(ID, data, new Vector2(X, Y) + initialOffset);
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
