/*
 * Holds the super form's timers and palette phase, plus the player state the super form replaced,
 * and saves and loads them. End clears the super fields and, depending on EndType, puts
 * CachedState back as the player's state; it does nothing unless the active player can go super or
 * the caller forces it. Load resets every field to its default first, so a value that is not a
 * JSON object gives a fresh state.
 */
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using System;

namespace RalsaFen.Entities
{
    public class SuperState : ISavable, ILoadable<SuperState>
    {
        public bool SuperFoxSlow;
        public TimeSpan SuperFoxTime;
        /// <summary>
        /// Palette phase that Yuzu.Animate advances; the floor of it, modulo the palette count,
        /// picks the palette.
        /// </summary>
        public double SuperFoxPal;
        public PlayerState CachedState;

        public SuperState()
        {
            CachedState = PlayerState.YuzuDefault;
        }

        public void End(EndType type, bool forceEndIfNonSuperPlayer)
        {
            if (!Core.GetActivePlayer().CanSuper() && !forceEndIfNonSuperPlayer)
                return;

            SuperFoxSlow = false;
            SuperFoxTime = TimeSpan.Zero;
            SuperFoxPal = 0;

            // KeepPlayerState only clears the fields; RestoreIfCurrentlySuper restores only when
            // the current state is a super state.
            switch (type)
            {
                case EndType.RestorePlayerState:
                    Core.GameState.Player = CachedState;
                    break;

                case EndType.RestoreIfCurrentlySuper:
                    if (Core.GameState.Player.IsSuper())
                        Core.GameState.Player = CachedState;
                    break;
            }
        }

        public void Save(BinJsonWriter writer)
        {
            using (var w = writer.OpenObject())
            {
                writer.Write(nameof(SuperFoxSlow), SuperFoxSlow);
                writer.Write(nameof(SuperFoxTime), SuperFoxTime);
                writer.Write(nameof(SuperFoxPal), SuperFoxPal);
                // CachedState is written as a string through StringCache; Load parses it with
                // GetEnum and falls back to YuzuDefault.
                writer.Write(nameof(CachedState), StringCache.ToStringCached(CachedState, (int)CachedState));
            }
        }

        public SuperState Load(JVal json)
        {
            SuperFoxSlow = false;
            SuperFoxTime = TimeSpan.Zero;
            SuperFoxPal = 0;
            CachedState = PlayerState.YuzuDefault;

            if (!json.IsObject)
                return this;

            SuperFoxSlow = json.GetBool(nameof(SuperFoxSlow));
            // SuperFoxTime is read back as a tick count.
            SuperFoxTime = TimeSpan.FromTicks(json.GetLong(nameof(SuperFoxTime)));
            SuperFoxPal = json.GetDouble(nameof(SuperFoxPal));
            CachedState = json.GetEnum<PlayerState>(nameof(CachedState), PlayerState.YuzuDefault, true);

            return this;
        }

        public enum EndType
        {
            KeepPlayerState,
            RestorePlayerState,
            RestoreIfCurrentlySuper,
        }
    }
}
