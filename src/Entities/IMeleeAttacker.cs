/*
 * Gives melee attack code access to an attacker's current attack, mirror flag, sprite and
 * animation state, with callbacks for attack end, wall sticking and emotes.
 */
using Franca;
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IMeleeAttacker
    {
        void MeleeAttackEnded(MeleeAttackInst attack);
        bool TryWallStick();
        MeleeAttackInst MeleeAttack { get; set; }
        bool WallSticking { get; }
        bool Carrying { get; }
        bool Mirror { get; set; }
        AnimState AnimState { get; }
        ISprite Sprite { get; }
        bool IsEnemy { get; }
        void Emote(EmoteAnim emote);
    }
}
