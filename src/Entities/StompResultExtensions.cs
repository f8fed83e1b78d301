/*
 * Applies a stomp result to the stomped entity. Bounce and Die flip it and kill it without fading.
 * Exploded kills it with a fade and spawns its explosion particle. Other results change nothing.
 */
namespace RalsaFen.Entities;

public static class StompResultExtensions
{
    public static StompResult ApplyDefaultEffects(this StompResult result, Entity entity)
    {
        if (result == StompResult.Bounce || result == StompResult.Die)
        {
            entity.Die(false);
            entity.PreserveSpeed = false;
            entity.Flipped = true;
        }
        else if (result == StompResult.Exploded)
        {
            entity.Die(true);
            Core.SpawnParticle(entity.GetExplosionParticleType(),
                entity.Position, true, false, 15);
        }
        return result;
    }

    public static StompResult WithBounceSound(this StompResult result)
    {
        // Turns Die into Bounce; other results pass through unchanged.
        return result == StompResult.Die ? StompResult.Bounce : result;
    }
}
