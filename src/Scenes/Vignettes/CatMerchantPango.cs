/*
 * Plays a short, unskippable scene. Setup swaps sprites and removes drop shadows, then Script runs
 * frame by frame: a 6 s fade-in, the Akko entity walking up to the wagon, the merchant jumping in
 * an arc onto the wagon, all three entities moving left together with the camera locked, and then
 * a 3 s fade-out.
 */
using Franca;
using Franca.Easing;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.Vignettes {
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class CatMerchantPango : Scene {

        public override void Setup() {
            // Setup and Script each fetch the same entities again; if the Yuzu entity is missing,
            // the nearest player stands in as the merchant in both.
            Entity merchant = Yuzu.GetEntity();
            Entity pango = Akko.GetEntity();
            Entity wagon = Character.GetEntity("CatWagon");
            if (merchant == null) {
                merchant = Map.GetNearestPlayer();
            }

            merchant.SetSprite(Assets.Get<ISprite>(AssetType.CatMerchantSprite));
            pango.SetSprite(Assets.Get<ISprite>(AssetType.BigPangoSprite));
            wagon.Emote(new EmoteAnim(1, 1.0, false, true));
            // A chained assignment turns off the drop shadow on all three entities.
            merchant.HasDropShadow = pango.HasDropShadow = wagon.HasDropShadow = false;
        }

        public override IEnumerable<ISceneAction> Script() {
            Entity merchant = Yuzu.GetEntity();
            Entity pango = Akko.GetEntity();
            Entity wagon = Character.GetEntity("CatWagon");
            if (merchant == null) {
                merchant = Map.GetNearestPlayer();
            }

            TimeSpan fadeTime = TimeSpan.FromSeconds(6.0);
            TimeSpan fadeElapsed = TimeSpan.Zero;
            while (true) {
                // Real elapsed time builds up each frame, and SetAlpha runs before the exit check,
                // so the last frame is drawn at full alpha once 6 s is reached.
                fadeElapsed += Time.RealElapsed;
                SetAlpha(Calc.Alpha(fadeElapsed, fadeTime));
                if (fadeElapsed >= fadeTime) {
                    break;
                }
                yield return null;
            }

            // The entity stops 2.5 units left of the wagon. For example, with the wagon at X 10
            // the target is 7.5, and the callback clamps X and zeroes SpeedX so it does not move
            // past that point.
            double pangoTo = wagon.X - 2.5;
            yield return MoveEntityTo(pango, pangoTo, Direction.Right, 0.5, e => {
                if (e.X >= pangoTo) {
                    e.X = pangoTo;
                    e.SpeedX = 0.0;
                }
            });

            pango.Face(Direction.Left);
            yield return Pause(1.25);

            // Physics is turned off so the hand-set X, Y and Z are not overridden during the jump.
            merchant.ApplyPhysics = false;
            double merchantFromX = merchant.X;
            double merchantFromY = 0.0;
            double merchantFromZ = merchant.Z;
            double merchantToX = wagon.X - 1.0;
            double merchantToY = 0.875;
            double merchantHighY = 1.25;
            double merchantToZ = wagon.Z + 0.125;
            TimeSpan jumpElapsed = TimeSpan.Zero;
            TimeSpan jumpDuration = TimeSpan.FromSeconds(0.5);
            while (true) {
                jumpElapsed += Time.RealElapsed;
                // X and Z move linearly over 0.5 s. The drawn height, Z minus Y, rises from 0 to
                // 1.25 during the first half with an ease-out, then falls to 0.875 during the
                // second half with an ease-in.
                double alpha = Calc.Alpha(jumpElapsed, jumpDuration);

                merchant.X = Calc.Lerp(merchantFromX, merchantToX, alpha);
                merchant.Z = Calc.Lerp(merchantFromZ, merchantToZ, alpha);
                if (alpha < 0.5) {
                    alpha *= 2.0;
                    double yAlpha = Calc.Lerp(merchantFromY, merchantHighY, SineEase.Out.Ease(alpha));
                    // Y is written as Z minus the height, so a larger height draws the merchant
                    // higher above its ground position.
                    merchant.Y = merchant.Z - yAlpha;

                } else {
                    // The second half rescales alpha to 0 to 1. For example, an overall alpha of
                    // 0.75 becomes 0.5, and an overall alpha of 0.5 gives the peak height of 1.25.
                    alpha = (alpha - 0.5) * 2.0;
                    double yAlpha = Calc.Lerp(merchantHighY, merchantToY, SineEase.In.Ease(alpha));
                    merchant.Y = merchant.Z - yAlpha;
                }

                // During the first half the rescaled alpha stays below 1, so the loop only ends
                // when the second half's alpha reaches 1.
                if (alpha >= 1.0) {
                    break;
                }

                yield return null;
            }

            yield return Pause(1.5);

            LockCamera();
            // These offsets are taken before the walk so that the callback can keep the merchant
            // and the wagon at the same distance from the walking entity on every frame.
            double merchantDist = merchant.X - pango.X;
            double wagonDist = wagon.X - pango.X;
            wagon.AnimOverride = AnimType.Moving;
            yield return MoveEntityTo(pango, 4.0, Direction.Left, 0.5, e => {
                merchant.X = pango.X + merchantDist;
                wagon.X = pango.X + wagonDist;
            });

            fadeTime = TimeSpan.FromSeconds(3.0);
            fadeElapsed = TimeSpan.Zero;
            while (true) {
                fadeElapsed += Time.RealElapsed;
                // The alpha is reversed here, so the screen fades from 1 to 0 over 3 s.
                SetAlpha(1.0 - Calc.Alpha(fadeElapsed, fadeTime));
                yield return null;
            }
        }

        public override bool CanSkip => false;
        public override bool CanSuppress => false;
    }
}
