/*
 * An immutable snapshot of a sprite, a player state and a vehicle state; it has no save or load
 * logic of its own.
 */
using Franca;
using RalsaFen.Sprites;


namespace RalsaFen
{
    public readonly struct SavedPlayerState
    {

        public readonly ISprite Sprite;
        public readonly PlayerState State;
        public readonly VehicleState Vehicle;
        public SavedPlayerState(ISprite sprite,PlayerState state,VehicleState vehicle)
        {
            this.Sprite=sprite;
            this.State=state;
            this.Vehicle=vehicle;
        }

    }
}
