/*
 * Defines the Oni AI variants and an AI contract whose hooks return a result for each damage kind,
 * plus a parent-update hook.
 */
using Franca;
using RalsaFen.Particles;
using RalsaFen.Steam;

namespace RalsaFen.Entities
{
    public enum OniType
    {
        NoAI,
        Intro,
        FinalBoss,
    }

    public interface IOniAI
    {
        SuperDamageResult OnTakeSuperDamage(Entity source);
        ProjectileDamageResult OnTakeProjectileDamage(Entity source);
        MeleeDamageResult OnTakeMeleeDamage(Entity source);
        void OnParentUpdate();
    }
}
