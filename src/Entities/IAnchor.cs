/*
 * Contract for anchors: a movement vector, anchoring and touch callbacks, crusher and wall-sticker
 * flags, and despawn.
 */
using Franca;

namespace RalsaFen.Entities;

public interface IAnchor
{
    Vector2 AnchorMovement { get; }
    void Anchoring(Entity ent);
    void AnchorTouched(Entity ent);
    bool Crusher { get; }
    bool IsWallSticker { get; }
    void Despawn();
}
