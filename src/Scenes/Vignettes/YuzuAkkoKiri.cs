/*
 * Runs an unskippable scene with three entities. After an 8 s fade-in, the Yuzu entity walks in
 * and hops three times. Then, after an Akko emote, the Yuzu and Akko entities leave left in
 * parallel, the Kiri entity emotes and follows them, and the screen fades out over 3 s. Setup only
 * removes the drop shadows.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Scenes.Actions;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.Vignettes {
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzuAkkoKiri : Scene {

        public override void Setup() {
            Entity yuzu = Yuzu.GetEntity();
            Entity akko = Akko.GetEntity();
            Entity kiri = Kiri.GetEntity();

            yuzu.HasDropShadow = akko.HasDropShadow = kiri.HasDropShadow = false;
        }

        public override IEnumerable<ISceneAction> Script() {
            Entity yuzu = Yuzu.GetEntity();
            Entity akko = Akko.GetEntity();
            Entity kiri = Kiri.GetEntity();

            TimeSpan fadeTime = TimeSpan.FromSeconds(8.0);
            TimeSpan fadeElapsed = TimeSpan.Zero;
            while (true) {
                fadeElapsed += Time.RealElapsed;
                SetAlpha(Calc.Alpha(fadeElapsed, fadeTime));
                if (fadeElapsed >= fadeTime) {
                    break;
                }
                yield return null;
            }

            yuzu.Visible = true;
            // The move targets X 8.5 moving right, and the callback sets SpeedX to zero once X
            // reaches 12.75.
            yield return MoveEntityTo(yuzu, 8.5, Direction.Right, 1.3, e => {
                if (e.X >= 12.75) {
                    e.SpeedX = 0.0;
                }
            });
            yield return Pause(0.5);

            akko.Face(yuzu);
            kiri.Face(yuzu);
            yield return Pause(0.5);

            // Each hop pauses 0.2 s so the entity can leave the ground before the loop waits for
            // OnGround, which keeps the next jump from starting too soon.
            for (int i = 0; i < 3; i++) {
                yuzu.Jump(false);
                yuzu.Ground(false);
                yield return Pause(0.2);
                while (!yuzu.OnGround) {
                    yield return null;
                }
            }

            yield return Emote(akko);
            yield return Pause(0.5);

            // Both moves run at the same time, so the next step waits on the ParallelActions group
            // and not on either move alone.
            List<ParallelActionInfo> looks = new List<ParallelActionInfo>()
            {
                new ParallelActionInfo(
                    new MoveEntityTo(yuzu, 5.5, Direction.Left, 1.3, e => {
                        if (e is Player p) {
                            // When the moving entity is a Player, its speed is forced on every
                            // update of this move.
                            p.ForceMaxKiSpeed(false);
                        }

                        // Each mover is hidden once X reaches 5.75, a little before its 5.5
                        // target.
                        if (e.X <= 5.75) {
                            e.Visible = false;
                        }
                    })
                ),
                new ParallelActionInfo(
                    new MoveEntityTo(akko, 5.5, Direction.Left, 0.8, e => {
                        if (e.X <= 5.75) {
                            e.Visible = false;
                        }
                    })
                )
            };

            yield return new ParallelActions(looks);
            yield return Emote(kiri, 1, 1.25);
            yield return Pause(0.15);

            // This move passes no speed value and uses the same hide threshold as the moves above.
            yield return MoveEntityTo(kiri, 5.5, Direction.Left, e => {
                if (e.X <= 5.75) {
                    e.Visible = false;
                }
            });

            fadeTime = TimeSpan.FromSeconds(3.0);
            fadeElapsed = TimeSpan.Zero;
            while (true) {
                fadeElapsed += Time.RealElapsed;
                // The alpha is reversed here, fading the screen from 1 to 0 over 3 s.
                SetAlpha(1.0 - Calc.Alpha(fadeElapsed, fadeTime));
                yield return null;
            }
        }

        public override bool CanSkip => false;
        public override bool CanSuppress => false;
    }
}
