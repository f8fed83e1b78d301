/*
 * An orb tile that picks its sprite asset from an element number. It shows one of two emotes
 * depending on whether it is powered, is drawn before entities, and has no physics volume.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class ElementalOrb : TileEntity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(ElementalOrb).GetFields(PubPrivInst)));
        }

        public ElementalOrb(int id, JVal data, RectangleF area, int element) : this(id, data, PositionFromArea(area), element) { }
        public ElementalOrb(int id, JVal data, Vector2 pos, int element)
            : base(id, Assets.Get<ISprite>(AssetType.ParticleOrbEarth + element), data, pos) {
            Element = element;
            CanMirror = false;
            HasPhysicsVolume = false;
            DrawOrder = SpriteDrawOrder.BeforeEntities;
        }
        /// <summary>
        /// Without an element argument, element 0 is used.
        /// </summary>
        public ElementalOrb(int id, JVal data, Vector2 pos) : this(id, data, pos, 0) { }

        protected override ISpriteFrame GetTex() {
            if (Sprite == null) {
                return null;
            }
            // A powered orb shows emote 2 and an unpowered one shows emote 1.
            return Sprite.GetEmote(animState, false, Powered ? 2 : 1);
        }

        protected override BaseAI CreateAI() {
            return null;
        }

        protected override Entity _Clone() {
            // The clone keeps Element but not Powered, so a copy starts unpowered.
            return new ElementalOrb(ID, data, new Vector2(X, Y), Element);
        }
        public override bool ApplyMovementPhysics => false;
        public bool Powered { get; set; }
        public int Element { get; set; }
    }
}
