/*
 * Runs a hopping enemy at half gravity and 1.15 times speed, whose AIHop receives the
 * stealthImmune flag read from JSON.
 */
using System.Collections.Generic;
using System.Reflection;
using Coroutines;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    #region Karakasa

    public class Karakasa : Entity {
        bool stealthImmune;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Karakasa).GetFields(Entity.PubPrivInst)));
        }

        public Karakasa(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {
        }

        public Karakasa(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.KarakasaSprite), data, pos) {
            GravityScalar = 0.5;
            // Multiplies, so the 1.15 factor stacks on the base speed scalar.
            SpeedScalar *= 1.15;
            animSpeed = 0.25;
        }

        public override void SetProperties(JVal json) {
            base.SetProperties(json);

            if (json.ContainsKey("stealthImmune")) {

                if (json["stealthImmune"].IsBool) {
                    stealthImmune = (bool)json["stealthImmune"];
                }

            }
        }

        /// <summary>
        /// Left empty so resetting does not touch this entity's animation state.
        /// </summary>
        public override void ResetAnimation() {
        }
        protected override BaseAI CreateAI() {
            // Builds the hop AI from the JSON flag with fixed values of 1.0 and 60. Lantern passes
            // 0.5 and 15 to the same AI.
            return new AIHop(this, stealthImmune, true, 1.0, 60);
        }
        protected override Entity _Clone() {
            return new Karakasa(ID, data, new Vector2(X, Y));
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
