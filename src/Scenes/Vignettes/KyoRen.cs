/*
 * Runs an unskippable scene with two entities. Setup assigns sprites, slows one animation and
 * draws the Akko entity in the foreground. Script fades in over 6.7 s, walks the Akko entity to X
 * 12.25, then hides it and swaps the Yuzu entity to a combined sprite placed midway between the
 * two, emotes and fades out over 3 s.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.Vignettes {
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KyoRen : Scene {

        public override void Setup() {
            Entity ren = Yuzu.GetEntity();
            Entity kyo = Akko.GetEntity();

            ren.SetSprite(Assets.Get<ISprite>(AssetType.TanukiArcadeSprite));
            // The animation runs at one-eighth speed until the approach callback sets it to zero.
            ren.AnimSpeed = 0.125;

            kyo.SetSprite(Assets.Get<ISprite>(AssetType.Villager2Sprite));
            kyo.DrawOrder = SpriteDrawOrder.Foreground;
        }

        public override IEnumerable<ISceneAction> Script() {
            Entity ren = Yuzu.GetEntity();
            Entity kyo = Akko.GetEntity();

            TimeSpan fadeTime = TimeSpan.FromSeconds(6.7);
            TimeSpan fadeElapsed = TimeSpan.Zero;
            while (true) {
                fadeElapsed += Time.RealElapsed;
                SetAlpha(Calc.Alpha(fadeElapsed, fadeTime));
                if (fadeElapsed >= fadeTime) {
                    break;
                }
                yield return null;
            }

            //Kyo approaches
            double kyoToX = 12.25;
            kyo.Visible = true;
            // The callback clamps X at 12.25 and stops the entity so it does not overshoot the
            // target.
            yield return MoveEntityTo(kyo, kyoToX, Direction.Right, 0.575, e => {
                if (e.X >= kyoToX) {
                    e.SpeedX = 0.0;
                    e.X = kyoToX;
                }
                // Once the walker passes X 8.5, the other entity turns toward it and its animation
                // freezes on frame 0; this repeats on every later frame.
                if (e.X >= 8.5) {
                    ren.Face(kyo);
                    ren.AnimSpeed = 0;
                    ren.SetAnimFrame(0);
                }
            });
            // X is set again after the move so the final position is exactly 12.25.
            kyo.X = kyoToX;

            yield return Pause(0.75);

            ren.Face(Direction.Right);
            yield return Pause(0.4);

            kyo.Visible = false;
            kyo.X -= 1.0 / 16.0;
            // The combined sprite goes at the midpoint of the two positions. For example, entities
            // at X 13 and 12.1875 put it at X 12.59375.
            ren.Pos3D = (ren.Pos3D + kyo.Pos3D) / 2;
            ren.Face(Direction.Right);
            ren.SetSprite(Assets.Get<ISprite>(AssetType.KyoLetterSprite));

            yield return Emote(ren, 1, 1.175);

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
