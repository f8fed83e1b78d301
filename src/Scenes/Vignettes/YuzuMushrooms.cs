/*
 * Runs an unskippable scene in which one entity walks to X 11 and plays a chain of emotes, then
 * the screen fades out. The 6 s fade-in, the walk and every emote run in strict order through
 * yielded scene actions.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.Vignettes {
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzuMushrooms : Scene {

        public override IEnumerable<ISceneAction> Script() {
            Entity yuzu = Yuzu.GetEntity();
            // If no Yuzu entity exists, the nearest player plays the part instead.
            if (yuzu == null) {
                yuzu = Map.GetNearestPlayer();
            }

            TimeSpan fadeTime = TimeSpan.FromSeconds(6.0);
            TimeSpan fadeElapsed = TimeSpan.Zero;
            while (true) {
                fadeElapsed += Time.RealElapsed;
                SetAlpha(Calc.Alpha(fadeElapsed, fadeTime));
                if (fadeElapsed >= fadeTime) {
                    break;
                }
                yield return null;
            }

            yield return MoveEntityTo(yuzu, 11.0, Direction.Right, 1.3);
            yield return Pause(0.2);
            yield return Emote(yuzu);
            yield return Pause(0.2);
            // This emote is set directly on the entity instead of being yielded, so the loop below
            // waits for it to report IsEmotePermaFrozen before the script moves on.
            yuzu.Emote(new EmoteAnim(3, TimeSpan.FromSeconds(-1.0), 1.45, false, false));
            while (!yuzu.IsEmotePermaFrozen) {
                yield return null;
            }

            yield return Pause(0.33);
            // Each yielded Emote finishes before the next one starts, so these three play one
            // after another.
            yield return Emote(yuzu, 14, 1.45);
            yield return Emote(yuzu, 10, 1.2);
            yield return Emote(yuzu, 11, 1.2);
            yield return Pause(1.0);
            // The last emote is started without waiting, so it plays during the fade-out.
            yuzu.Emote(new EmoteAnim(10, 1.2, false, false));

            fadeTime = TimeSpan.FromSeconds(3.0);
            fadeElapsed = TimeSpan.Zero;
            while (true) {
                fadeElapsed += Time.RealElapsed;
                // The alpha is reversed, fading the screen to 0 over 3 s.
                SetAlpha(1.0 - Calc.Alpha(fadeElapsed, fadeTime));
                yield return null;
            }
        }

        public override bool CanSkip => false;
        public override bool CanSuppress => false;
    }
}
