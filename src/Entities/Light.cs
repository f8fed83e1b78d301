/*
 * Places an invisible, inert light source. Every per-frame and death override is empty or returns
 * null, so it never animates, thinks, moves, draws or dies and only contributes its light.
 */
using System.Collections.Generic;
using System.Reflection;
using Coroutines;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    #region Light

    public class Light : Entity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Light).GetFields(Entity.PubPrivInst)));
        }

        public Light(int id, JVal data, RectangleF area)
            : this(id, data, new Vector2(area.Left + area.Width / 2, area.Top + area.Height / 2)) {
            // Only the area constructor sizes the light, centered on the area and matching its
            // width and height.
            LightSize = new SizeF(area.Width, area.Height);
        }

        public Light(int id, JVal data, Vector2 pos)
            : base(id, null, data, pos) {
            CanBeKilled = false;
            CanCollide = false;
            ApplyPhysics = false;
            IsLight = true;
            HasDropShadow = false;
        }
        protected override BaseAI CreateAI() {
            return null;
        }

        protected override Entity _Clone() {
            // The clone copies LightSize, because the position constructor does not set it.
            return new Light(ID, data, new Vector2(X, Y)) { LightSize = LightSize };
        }

        public override void Animate() {

        }

        public override void Die(bool fade) {
        }

        protected override ISpriteFrame GetTex() {
            return null;
        }

        public override void TickAI() {
        }

        public override void Update() {
        }

        public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order) {
        }

        #region overrides

        public override bool ApplyMovementPhysics {
            get {
                return false;
            }
        }

        public override bool IsEnemy {
            get {
                return false;
            }
        }
        #endregion
    }
    #endregion
}
