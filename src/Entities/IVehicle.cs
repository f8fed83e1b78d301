/*
 * Rideable vehicle contract: the player is passed into the calls for entering, exiting, updating,
 * choosing a sprite and rendering the occupant, while properties give the exit offset, persistence
 * and which player actions stay allowed.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IVehicle
    {
        VehicleType Type { get; }

        ISprite GetSprite(PlayerState state, Player player);

        bool ProtectsFrom(IDamageSource source);

        void OnEnter(Player player);
        bool OnExit(Player player);

        void OnRenderOccupant(Player player, SpriteBatch batch, Vector2 pos, SpriteDrawOrder order);
        void Update(Player player);

        JVal GetVehicleData();

        Vector2 ExitOffset { get; }
        bool RenderPlayerStationary { get; }

        bool Persists { get; set; }

        bool CanJumpExit { get; }

        bool AllowBasicMelee { get; }
    }
}
