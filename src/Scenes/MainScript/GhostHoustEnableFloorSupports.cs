/*
 * Has no script steps and does all its work in OnFinish. It switches the map to its "Supports"
 * layer, plays a slam with a one-second camera shake, hides every GhostBlock and blows up every
 * enemy. CanSkip and CanSuppress are off and IsEmpty is on.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    public class GhostHoustEnableFloorSupports : Scene
    {
        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
        }

        protected override void OnFinish()
        {
            // With no map loaded, nothing happens at all, including the sound and the shake.
            if (Map != null)
            {
                Map.MakeActiveLayer("Supports");
                Audio.PlaySound(AssetType.SfxSlam, 2);
                ShakeCamera(2.5f, Core.CamShakeFrequency, TimeSpan.FromSeconds(1.0));
                // Set when an enemy was already dying. Such an enemy is not killed again, and one
                // explosion sound plays after the loop no matter how many there were.
                var play = false;
                foreach (var entity in Map.Entities)
                {
                    if (entity is GhostBlock block)
                        block.Visible = false;
                    else if (entity.IsEnemy)
                    {
                        // The exploded effects and the DeathAudioPlayed mark are applied to every
                        // enemy, whether or not it is already dying.
                        StompResult.Exploded.ApplyDefaultEffects(entity);
                        entity.DeathAudioPlayed = true;
                        if (!entity.Dying)
                            entity.Die();
                        else play = true;
                    }
                }

                if (play)
                    Audio.PlaySound(AssetType.SfxExplode);
            }
        }

        public override bool CanSuppress => false;
        public override bool IsEmpty => true;
        public override bool CanSkip => false;
    }
}
