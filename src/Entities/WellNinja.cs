/*
 * Defines a pop-up enemy driven by AIPopup that plays an emote for each popup phase and, at its
 * apex, throws three pooled shurikens chosen by the octant the AI reports for the player. Unlike
 * FlyingNinja, each shuriken's spawn offset is given by hand rather than derived from the sprite
 * size.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class WellNinja : Entity, IPopup
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(WellNinja).GetFields(PubPrivInst)));
        }

        public WellNinja(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public WellNinja(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.TanukiWellSprite), data, pos)
        {
            // Draws in the foreground unless drawOrder already holds a value.
            DrawOrder = drawOrder ?? SpriteDrawOrder.Foreground;
            RenderOffset = new Vector2(0.0, 6.0);
        }

        /// <summary>
        /// Plays the stomp sound itself and sets DeathAudioPlayed, ignores fade, and removes the
        /// drop shadow.
        /// </summary>
        public override void Die(bool fade)
        {
            Dead = true;
            Audio.PlaySound(AssetType.SfxStomp, 1.0);
            DeathAudioPlayed = true;
            HasDropShadow = false;
        }

        public void PopupAnim(PopupAnimType type)
        {
            switch (type)
            {
                case PopupAnimType.Ascend:
                    // Ascend and Descend pass TimeSpan.FromSeconds(-1.0) to the emote, PostAscend
                    // uses the form without a TimeSpan, and other types play nothing.
                    Emote(new(3, TimeSpan.FromSeconds(-1.0), 1.0, false));
                    break;
                case PopupAnimType.PostAscend:
                    Emote(new(4, 1.0, false));
                    break;
                case PopupAnimType.Descend:
                    Emote(new(5, TimeSpan.FromSeconds(-1.0), 1.0, false));
                    break;
            }
        }

        /// <summary>
        /// The volley is chosen from ai.PlayerOctant. The sides and the three lower octants share
        /// one fan (up-forward, forward, down-forward), with emote 1 for the lower octants and
        /// emote 2 for the sides. Octants not listed throw nothing.
        /// </summary>
        public void Apex(AIPopup ai, RelativeOctant octant)
        {
            switch (ai.PlayerOctant)
            {
                default:
                    break;
                case RelativeOctant.Left:
                case RelativeOctant.Right:
                case RelativeOctant.BottomRight:
                case RelativeOctant.Bottom:
                case RelativeOctant.BottomLeft:
                    if (ai.PlayerOctant == RelativeOctant.Bottom || ai.PlayerOctant == RelativeOctant.BottomLeft || ai.PlayerOctant == RelativeOctant.BottomRight)
                    {
                        Emote(new(1, 1.0, false));
                    }
                    else
                    {
                        Emote(new(2, 1.0, false));
                    }
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    // The second argument is the spawn offset from the ninja, with X measured in
                    // its facing: (1, -0.5) starts a shuriken one unit ahead and half a unit
                    // toward -Y.
                    ThrowShuriken(new(1.0, -1.0), new(0.7, -0.7));
                    ThrowShuriken(new(1.0, 0.0), new(1.0, -0.5));
                    ThrowShuriken(new(1.0, 1.0), new(1.0, -0.5));
                    break;
                case RelativeOctant.UpLeft:
                case RelativeOctant.UpRight:
                    Emote(new(2, 1.0, false));
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    ThrowShuriken(new(0.0, -1.0), new(0.0, -1.0));
                    ThrowShuriken(new(1.0, 0.0), new(1.0, -0.5));
                    ThrowShuriken(new(1.0, -1.0), new(0.7, -0.7));
                    break;
                case RelativeOctant.Up:
                    Emote(new(2, 1.0, false));
                    PlaySoundIfVisible(AssetType.SfxThrow, 1.0);
                    ThrowShuriken(new(0.0, -1.0), new(0.0, -1.0));
                    ThrowShuriken(new(-1.0, -1.0), new(-0.7, -0.7));
                    ThrowShuriken(new(1.0, -1.0), new(0.7, -0.7));
                    break;
            }
        }

        private void ThrowShuriken(Vector2 dir, Vector2 offset)
        {
            // A negative X flips the shuriken relative to the ninja, and X is then stored as its
            // absolute value. The spawn point uses the ninja's own Mirror, not the flipped one.
            bool mirror = dir.X < 0.0 ? !Mirror : Mirror;
            dir = new Vector2(Math.Abs(dir.X), dir.Y);
            TanukiKunai kun = EntityPool.Get<TanukiKunai>(JVal.Null, new Vector2(X - (Mirror ? offset.X : -offset.X), Y + offset.Y));
            kun.IsTemporary = true;
            kun.Init(dir, mirror);
            kun.SetSprite(Assets.Get<ISprite>(AssetType.TanukiShurikenSprite));
            Core.SpawnEntity(kun);
        }
        
        protected override BaseAI CreateAI()
        {
            return new AIPopup(this, true, false);
        }
        
        protected override Entity _Clone()
        {
            return new WellNinja(ID, data, new(X, Y));
        }

        public override bool ApplyMovementPhysics => false;
        public override int Points => 500;
    }
}
