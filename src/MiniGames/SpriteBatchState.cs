/*
 * Whether a sprite batch is inactive, or active in standard or palette mode.
 */
using Franca;

namespace RalsaFen.MiniGames
{
    public enum SpriteBatchState {
        Inactive,
        ActiveStandard,
        ActivePalette,
    }
}
