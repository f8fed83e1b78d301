/*
 * Defines a non-enemy, unkillable helper that is driven by an AIEntityImitator and copies that
 * AI's animation state on every update. Its sprite is re-chosen each update from UseDefaultSprite
 * and the active game state's SecondChance type. Reset, SetFixedOffset and ClearFixedOffset
 * forward to the imitator AI and do nothing when no such AI is attached.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Sprites;
using RalsaFen.GUI;
using Franca;
using Franca.Easing;
using System.Reflection;
using Coroutines;

namespace RalsaFen.Entities
{
    public class Foxling : Entity, IEntityImitator
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Foxling).GetFields(PubPrivInst)));
        }

        public Foxling(int id, JVal data, RectangleF area) :
            this(id, data, PositionFromArea(area))
        {
        }

        public Foxling(int id, JVal data, Vector2 pos) :
            base(id, Assets.Get<ISprite>(AssetType.FoxlingSprite), data, pos)
        {
            HasDropShadow = false;
            CanBeKilled = false;
            CanCollide = true;
            // Uses the drawOrder value when set, otherwise draws before the player.
            DrawOrder = drawOrder ?? SpriteDrawOrder.BeforePlayer;
        }

        public Entity ImitationTarget { get; set; }

        public void ThrowItem()
        {
            // Swaps back to the plain sprite for the emote, but the next Update's UpdateSprite
            // picks the sprite again unless UseDefaultSprite is set.
            Emote(new EmoteAnim(1, 1, false));
            Sprite = Assets.Get<ISprite>(AssetType.FoxlingSprite);
        }

        protected override ISpriteFrame GetTex()
        {
            var wasSpeed = SpeedY;
            // When airborne with zero vertical speed, SpeedY is briefly set to Single.Epsilon so
            // the base frame choice sees vertical motion; the real speed is restored before
            // returning.
            if(!OnGround && SpeedY == 0)
            {
                SpeedY = Single.Epsilon;
            }
            var r = base.GetTex();
            SpeedY = wasSpeed;
            return r;
        }

        public bool UseDefaultSprite { get; set; }

        public override void Update()
        {
            base.Update();
            var ai = AI as AIEntityImitator;
            if (ai != null)
            {
                // The AI's animation state is applied after base.Update and before the sprite is
                // chosen.
                ai.ApplyAnimState();
            }
            UpdateSprite();
        }

        public void UpdateSprite()
        {
            // Checks run in priority order: the UseDefaultSprite override first, then the
            // SecondChance type, and any other type falls back to the plain sprite.
            if (UseDefaultSprite)
            {
                Sprite = Assets.Get<ISprite>(AssetType.FoxlingSprite);
            }
            else if (Core.GameState.ActiveState.SecondChance == SecondChanceType.Default)
            {
                Sprite = Assets.Get<ISprite>(AssetType.FoxlingDeliverySprite);
            }
            else if(Core.GameState.ActiveState.SecondChance == SecondChanceType.ArcadeRevive)
            {
                Sprite = Assets.Get<ISprite>(AssetType.FoxlingTaiyakiSprite);
            }
            else
            {
                Sprite = Assets.Get<ISprite>(AssetType.FoxlingSprite);
            }
        }

        protected override BaseAI CreateAI()
        {
            if (Map.Parent.Topdown)
            {
                // On top-down maps the sprite is drawn one unit higher.
                RenderOffset = new Vector2(0, -1);
            }
            // The imitator keeps 120 of its target's past states and ticks even when it would
            // otherwise be skipped.
            return new AIEntityImitator(this, states: 120)
            {
                Separate = true,
                AlwaysTickAI = true,
            };
        }

        public override void Die(bool fade)
        {
            // The fade argument is ignored; the entity is simply marked dead.
            Dead = true;
        }

        public void Reset(Vector3 pos)
        {
            // Moves the entity and clears the imitator AI's state, so it restarts from the new
            // position.
            Pos3D = pos;
            var ai = AI as AIEntityImitator;
            if (ai != null)
            {
                ai.Reset();
            }
        }

        public void SetFixedOffset(Vector3 offset)
        {
            var ai = AI as AIEntityImitator;
            if (ai == null)
                return;
            ai.FixedOffset = offset;
        }

        public void ClearFixedOffset()
        {
            var ai = AI as AIEntityImitator;
            if (ai == null)
                return;
            ai.ClearFixedOffset();
        }

        protected override Entity _Clone()
        {
            return new Foxling(ID, data, new Vector2(X, Y));
        }

        public override bool ApplyMovementPhysics
        {
            get
            {
                return true;
            }
        }

        public override bool IsEnemy
        {
            get
            {
                return false;
            }
        }
    }
}
