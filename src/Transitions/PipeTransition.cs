using System;
using Franca;
using RalsaFen.Entities;

namespace RalsaFen.Transitions
{
    /// <summary>
    /// Runs inside a game: the entity slides into a pipe (up into an up pipe, down into a down
    /// pipe), then the pipe's exit action runs. The transition that action sets takes over; if
    /// none does, control returns to the player.
    /// </summary>
    public class PipeTransition : Transition
    {
        private const double Seconds = 0.75;

        private readonly Game game;
        private readonly Entity source;
        private readonly WellWarp warp;
        private readonly Action exit;
        private TimeSpan startTime;
        private double startY;
        private Sprites.SpriteDrawOrder drawOrder;
        private bool exited;

        public PipeTransition(Game game, Entity source, WellWarp warp, Action exit)
        {
            this.game = game;
            this.source = source;
            this.warp = warp;
            this.exit = exit;
            StopMusic = false;
            Start();
        }

        protected override void OnStart()
        {
            this.startTime = Time.Real;
            Audio.PlaySound(AssetType.SfxPipe);
            if (this.source == null)
                return;
            this.startY = this.source.Y;
            this.source.X = this.warp.X;
            this.source.SpeedX = this.source.SpeedY = 0;
            this.source.ApplyPhysics = false;
            this.source.CanCollide = false;
            this.drawOrder = this.source.DrawOrder;
            this.source.DrawUnder = true;
        }

        protected override bool Step()
        {
            double progress = Calc.Clamp((Time.Real - this.startTime).TotalSeconds / Seconds, 0, 1);
            if (this.source != null)
            {
                double depth = this.source.Sprite != null ? this.source.Sprite.SizeY : 1;
                this.source.Y = this.startY + (this.warp.IsUpWarp ? -depth : depth) * progress;
            }
            if (progress < 1)
                return false;
            if (!this.exited)
            {
                this.exited = true;
                this.exit?.Invoke();
            }
            // Another transition took over, or the mode is changing: stay in the pipe.
            if (this.game.Transition != this || this.game.Parent.NextMode != null)
                return false;
            if (this.source != null)
            {
                this.source.Y = this.startY;
                this.source.ApplyPhysics = true;
                this.source.CanCollide = true;
                this.source.DrawOrder = this.drawOrder;
            }
            return true;
        }
    }
}
