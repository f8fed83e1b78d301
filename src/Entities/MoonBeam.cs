/*
 * An invisible, unkillable beam drawn before entities. Its hitbox is a narrowed box over the
 * sprite. Dying is deferred: Die marks it, and GetTex completes the death once no emote is
 * playing.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class MoonBeam : Entity {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(MoonBeam).GetFields(PubPrivInst)));
        }

        public MoonBeam(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public MoonBeam(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.MoonBeamSprite), data, pos) {
            ApplyPhysics = false;
            AnimSpeed = 1.5;
            CanBeKilled = false;
            Visible = false;
            DrawOrder = SpriteDrawOrder.BeforeEntities;
        }
        public override SuperDamageResult OnTakeSuperDamage(Entity source) {
            return SuperDamageResult.Invincible;
        }

        protected override BaseAI CreateAI() {
            return null;
        }
        protected override Entity _Clone() {
            return new MoonBeam(ID, data, new Vector2(X, Y));
        }
        /// <summary>
        /// The hitbox is empty while an emote plays. Otherwise it is 75% of the sprite width and
        /// full height, with its bottom centred on X, Y. For a 2x3 sprite and a TileSize of 16, w
        /// is 24 and h is 48, the left edge is floor(X*16 - 12) and the top is floor(Y*16 - 48).
        /// </summary>
        public override Rectangle GetHitbox() {
            if (IsEmoting) {
                return Rectangle.Empty;
            }
            // With no sprite, a size of one tile is used.
            double sizeX = Sprite != null ? Sprite.SizeX : 1;
            double sizeY = Sprite != null ? Sprite.SizeY : 1;
            int w = Calc.Round(sizeX * Core.TileSize * 0.75);
            int h = Calc.Round(sizeY * Core.TileSize);
            // w / 2 is integer division, so an odd width of 25 is offset by 12.
            return new Rectangle(Calc.Floor(X * Core.TileSize - w / 2), Calc.Floor(Y * Core.TileSize - h), w, h);
        }

        /// <summary>
        /// The fade argument is not used. A hidden beam dies at once; a visible one only becomes
        /// dying.
        /// </summary>
        public override void Die(bool fade) {
            if (!Visible) {
                Dead = true;
                return;
            }
            _dying = true;
        }
        protected override ISpriteFrame GetTex() {
            ISpriteFrame result = base.GetTex();
            // Death finishes on the first frame fetch with no emote running, so a running emote
            // plays out first.
            if (_dying && !IsEmoting) {
                Dead = true;
            }
            return result;
        }

        public override bool ApplyMovementPhysics => false;
        public override int Points => 0;
        /// <summary>
        /// The beam stops counting as an enemy as soon as it starts dying.
        /// </summary>
        public override bool IsEnemy => !_dying;

        private bool _dying;
    }
}
