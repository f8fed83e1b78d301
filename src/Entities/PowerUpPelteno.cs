/*
 * A pickup that restores YuzuDefault. It starts floating, with gravity and collision off, and bobs
 * while activated. When dropped out of a block it becomes an ordinary physics object.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class PowerUpPelteno : PowerUp
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
            => base.GatherFields(fields.Add(typeof(PowerUpPelteno).GetFields(PubPrivInst)));

        public PowerUpPelteno(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public PowerUpPelteno(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.PeltenoPowerUpSprite), data, pos)
        {
            CanCollide = false;
            GravityScalar = 0;
        }

        protected override void OnDropOutOfBlock()
        {
            // Clearing RenderOffset removes any bob left from floating. Gravity 1 also stops
            // further bobbing, since Animate checks GravityScalar == 0.
            SetAI(null);
            GravityScalar = 1;
            CanCollide = true;
            RenderOffset = Vector2.Zero;
        }

        TimeSpan activatedTime;

        public override void Animate()
        {
            base.Animate();

            if(Activated && IsIcon is false && GravityScalar == 0)
                RenderOffset = new(RenderOffset.X, -2 + Calc.Round(Math.Sin((Time.Game - activatedTime).TotalSeconds * 8)));
        }

        public override bool PickedUp(Player player)
        {
            Dead = true;
            return player.PowerUp(PlayerState.YuzuDefault);
        }

        protected override BaseAI? CreateAI() => null;
        protected override Entity _Clone() => new PowerUpPelteno(ID, data, new(X, Y));

        public override void Activate()
        {
            base.Activate();
            // The activation time sets the bob's phase: at activation, sin is 0 and the offset is
            // -2.
            activatedTime = Time.Game;
        }

        public override InventoryItems ItemType => InventoryItems.PeltenoPowerUp;

    }
}
