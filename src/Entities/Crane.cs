/*
 * Crane is a pooled entity with a pool MinCount of 16. SetProperties takes its GravityScalar from
 * descentSpeed, and GetPhysicsVolume gives other entities a thin solid strip to collide with. Its
 * IAnchor members report how far it has moved from its bullet AI's last physics position. Render
 * draws a separate background sprite in the before-player pass.
 */
using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    [PooledEntityType(16)]
    public partial class Crane : TileEntity , IAnchor
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Crane).GetFields(PubPrivInst)));
        }
        
        ISprite craneSprite;
        ISprite bgSprite;

        public Crane(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public override void SetProperties(JVal json)
        {
            this.drawOrder = null;
            base.SetProperties(json);

            // Zero unless descentSpeed is a number: descentSpeed 0.5 gives GravityScalar 0.5,
            // while a missing or non-numeric value leaves the crane with no gravity.
            GravityScalar = 0;

            if (json.ContainsKey("descentSpeed"))
            {
                if (json["descentSpeed"].IsNumber)
                {
                    GravityScalar = (double)json["descentSpeed"];
                }
            }
        }

        /// <summary>
        /// The strip is 2 wide and 6/16 = 0.375 tall, with its top-left one unit up and left of the
        /// position; at (10, 5) it is (9, 4, 2, 0.375). Because the height is not whole,
        /// PhysicsCollisions yields it as one block rather than unit tiles.
        /// </summary>
        public override RectangleF GetPhysicsVolume(Entity physicsTarget)
        {
            return new RectangleF
            (
                X - 1,
                Y - 1,
                2,
                6 / 16.0
            );
        }

        public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
        {
            if (order == SpriteDrawOrder.BeforePlayer)
            {
                // In the before-player pass nothing is drawn unless the crane currently shows
                // craneSprite. In that case bgSprite is drawn and the sprite is put back, so the
                // other passes still draw craneSprite.
                if (this.Sprite != this.craneSprite)
                {
                    return;
                }

                var originalSprite = this.Sprite;
                this.Sprite = this.bgSprite;

                base.Render(batch, pos, order);

                this.Sprite = originalSprite;
            }
            else
            {
                base.Render(batch, pos, order);
            }
        }
        
        protected override Entity _Clone()
        {
            return new Crane(ID, data, new Vector2(X, Y));
        }

        protected override BaseAI CreateAI()
        {
            // Reusing the existing AIBullet after Reset(this) keeps a single AI instance on a
            // crane across pool reuses.
            if (this.AI is AIBullet ai)
            {
                ai.Reset(this);
                return ai;
            }

            return new AIBullet(this, data, 1);
        }

        public void Despawn()
        {
            Dead = true;
        }

        public void Anchoring(Entity ent)
        {
        }

        public void AnchorTouched(Entity ent)
        {
        }

        public Vector2 AnchorMovement
        {
            get
            {
                if (!(this.AI is AIBullet ai))
                {
                    return Vector2.Zero;
                }

                return this.Position - ai.LastPhysicsPos;
            }
        }

        public bool Crusher
        {
            get
            {
                return false;
            }
        }

        public bool IsWallSticker
        {
            get
            {
                return false;
            }
        }
    }
}
