using System;
using RalsaFen.Entities;

namespace RalsaFen.Transitions
{
    /// <summary>
    /// The end of a level at the tori gate: the player walks on through the gate in the given
    /// direction, the stage clear text shows until a button is pressed, and the game returns to
    /// the overworld with the level cleared. The bonus height from the map (NaN when none) is
    /// accepted as given.
    /// </summary>
    public class ToriLevelEndTransition : Transition
    {
        /// <summary>
        /// How far past the gate's centre the player walks, in tiles, and the longest the walk
        /// may take.
        /// </summary>
        private const double WalkDistance = 4;
        private static readonly TimeSpan MaxWalkTime = TimeSpan.FromSeconds(3);
        /// <summary>
        /// The clear text stays at least this long, so a button still held from the walk does not
        /// skip it.
        /// </summary>
        private static readonly TimeSpan MinTextTime = TimeSpan.FromSeconds(1);

        private readonly Game game;
        private readonly Player player;
        private readonly InputDirection direction;
        private readonly double x;
        private TimeSpan startTime;
        private TimeSpan textTime;
        private bool walking;
        private bool exited;

        public ToriLevelEndTransition(Game game, Player player, InputDirection direction, double x, double bonusHeight)
        {
            this.game = game;
            this.player = player;
            this.direction = direction;
            this.x = x;
            Start();
        }

        protected override void OnStart()
        {
            this.startTime = Time.Real;
            this.walking = this.player != null;
            Audio.PlayMusic(AssetType.MusVictory, false, MusicTag.Base);
        }

        protected override bool Step()
        {
            if (this.walking)
            {
                bool past = this.direction == InputDirection.Left ? this.player.X <= this.x - WalkDistance : this.player.X >= this.x + WalkDistance;
                if (!past && Time.Real - this.startTime < MaxWalkTime)
                {
                    this.player.Move(this.direction);
                    return false;
                }
                this.player.Move(InputDirection.None);
                this.walking = false;
            }
            if (!this.game.ShowStageClearText && !this.exited)
            {
                this.game.ShowStageClearText = true;
                this.textTime = Time.Real;
                return false;
            }
            if (!this.exited && Time.Real - this.textTime >= MinTextTime && this.game.HasInputThisFrame)
            {
                this.exited = true;
                this.game.ShowStageClearText = false;
                this.game.ExitToOverworld(true);
            }
            // Once the game leaves, the mode change takes over; this stays until then.
            return false;
        }
    }
}
