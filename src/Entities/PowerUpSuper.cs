/*
 * A super power-up that floats with a small bob while its gravity is 0, and falls with normal
 * gravity and collision once OnDropOutOfBlock runs. Picking it up always consumes it. It powers
 * the player up to their Super value only when the player has one and a type that can super, and
 * it starts the super music when that succeeds.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities
{
    public class PowerUpSuper : PowerUp
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields) => base.GatherFields(fields.Add(typeof(PowerUpSuper).GetFields(PubPrivInst)));

        public PowerUpSuper(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        { }

        public PowerUpSuper(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.SuperPowerUpSprite), data, pos)
        {
            CanCollide = false;
            GravityScalar = 0;
        }

        protected override void OnDropOutOfBlock()
        {
            // Clears the AI and the bob offset so that ordinary gravity and collision take over
            // from the floating state.
            SetAI(null);
            GravityScalar = 1;
            CanCollide = true;
            RenderOffset = Vector2.Zero;
        }

        public override void Animate()
        {
            base.Animate();

            if (Activated && !IsIcon && GravityScalar == 0)
            {
                // round(sin(8t)) is -1, 0 or 1, so the offset bobs between -3 and -1 with a period
                // of about 0.79 seconds, timed from Activate.
                RenderOffset = new Vector2(RenderOffset.X, -2 + Calc.Round(Math.Sin((Time.Game - activatedTime).TotalSeconds * 8)));
            }
        }

        public override bool PickedUp(Player player)
        {
            // handle super
            if (player.IsSuper)
            {
                // cancel before setting dead, else it'll accidentally cache part of the powerup state
                Core.GameState.Player = Core.GameState.Super.CachedState;
            }

            // The item is consumed even when the player cannot transform and false is returned.
            Dead = true;

            if (player.Super != null && player.Type != null && player.Type.Value.CanSuper())
            {
                bool transformed = player.PowerUp(player.Super.Value);
                if (transformed)
                    Player.PlaySuperMusic(Core.CurrentMode);

                return transformed;
            }

            return false;
        }

        protected override BaseAI CreateAI() => null;
        protected override Entity _Clone() => new PowerUpSuper(ID, data, new Vector2(X, Y));

        public override InventoryItems ItemType => InventoryItems.SuperPowerUp;

        private TimeSpan activatedTime;

        public override void Activate()
        {
            base.Activate();
            activatedTime = Time.Game;
        }
    }
}
