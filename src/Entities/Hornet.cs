/*
 * Runs a pooled hornet that flies under AIBullet and counts as an enemy only while isDangerous is
 * set. FadeIn makes it harmless and starts a coroutine that steps through three fade palettes over
 * 0.25 s of game time, making it dangerous again at the halfway point. Update resumes that
 * coroutine once per frame and plays a buzz the first time the hornet is on screen. Calling FadeIn
 * while the coroutine is still alive sets resetFadeCo, which makes the running routine start over.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Coroutines;
using Franca;
using Franca.Audio;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    #region Hornet
    [PooledEntityType(16)]
    public class Hornet : Entity {
        public static string[] FadeInPalettes = { "hornet-fade0", "hornet-fade1", "hornet-fade2" };
        private Coroutine<int> fadeInCo;

        bool isDangerous;
        bool resetFadeCo;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Hornet).GetFields(Entity.PubPrivInst)));
        }

        public Hornet(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {
        }

        public Hornet(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.HornetSprite), data, pos) {
            ApplyPhysics = false;
            CanCollide = false;
            // Multiplies rather than assigns, so the base speed is scaled by 1.5.
            SpeedScalar *= 1.5;
            isDangerous = true;
        }

        bool buzzSoundPlayed;
        public override void Update() {
            if (fadeInCo != null) {
                // An ended coroutine is dropped, so the next FadeIn creates a fresh one.
                if (fadeInCo.Resume().Status == CoStatus.Ended) {
                    fadeInCo = null;
                }
            }

            if (!buzzSoundPlayed && IsOnScreen(this)) {
                buzzSoundPlayed = true;
                Audio.PlaySound(AssetType.SfxBuzz, 0.7);
            }

            base.Update();
        }

        protected override BaseAI CreateAI() {
            // An existing AIBullet is reset and reused instead of being replaced.
            if (AI is AIBullet ai) {
                ai.Reset(this);
                return ai;
            }

            return new AIBullet(this, data, 0);
        }

        protected override Entity _Clone() {
            return new Hornet(ID, data, new Vector2(X, Y));
        }

        public void FadeIn() {
            isDangerous = false;
            Pal = RalsaFen.Sprites.Palette.GetPalette(FadeInPalettes[0]);

            // Only a missing or ended coroutine is recreated; a live one is flagged to restart
            // instead.
            if (fadeInCo == null || fadeInCo.Status == CoStatus.Ended) {
                fadeInCo = Coroutine.Create<int>(FadeInRoutine(), false);
            } else {
                resetFadeCo = true;
            }
        }

        IEnumerable<int> FadeInRoutine() {
            while (true) {
                resetFadeCo = false;

                TimeSpan startTime = Time.Game;
                TimeSpan duration = TimeSpan.FromSeconds(0.25);
                while (Time.Game - startTime < duration) {
                    // n runs from 0 to 1 across the 0.25 s fade.
                    double n = (double)(Time.Game.Ticks - startTime.Ticks) / duration.Ticks;

                    if (n >= 0.5) {
                        isDangerous = true;
                    }

                    if (n >= 1) {
                        break;
                    }

                    // The index is the floor of 4n: n=0.3 gives 1, and n=0.8 gives 3, which is
                    // clamped to 2. The last palette therefore shows from the halfway point, the
                    // same moment the hornet turns dangerous.
                    int index = (int)Calc.Lerp(0.0, 4.0, n);
                    
                    if (index < 0) {
                        index = 0;
                    }

                    if (index >= FadeInPalettes.Length) {
                        index = FadeInPalettes.Length - 1;
                    }

                    Pal = RalsaFen.Sprites.Palette.GetPalette(FadeInPalettes[index]);

                    yield return 1;

                    if (resetFadeCo) {
                        // Restart if we got an FadeIn() while we
                        // were still fading in.
                        break;
                    }
                }

                // Restart from the top of the outer loop, which clears the flag.
                if (resetFadeCo) {
                    continue;
                }

                // Fade complete: restore the normal palette and idle until the next FadeIn.
                Pal = RalsaFen.Sprites.Palette.DefaultPalette;

                do {
                    yield return 1;
                    // Keep palette in non-faded state until
                    // FadeIn() is called.
                } while (!resetFadeCo);

                // Once FadeIn() is called again, start over.
            }
        }

        #region overrides

        public override bool ApplyMovementPhysics {
            get {
                return false;
            }
        }
        public override int Points {
            get {
                return 244;
            }
        }

        public override bool IsEnemy {
            get {
                return isDangerous;
            }
        }
        #endregion
    }
    #endregion
}
