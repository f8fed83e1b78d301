/*
 * Plays the Oni's power-down. Setup freezes the Oni in an emote, clears its AI and removes the map
 * hazards. Script moves Kiri into place, then for six seconds spawns explosions over the Oni's
 * sprite pixels in an order drawn from an LFSR. During that time it calls the boulder layer's drop
 * script once the alpha passes 0.5 and steps the Oni through the oni-explode palettes. The Oni
 * then dies and its glow fades over 0.1 s. OnFinish swaps the player to Yuzu and changes to the
 * final-fight map with the FinaleOniIsDownYuzuAwakens scene.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes;
using RalsaFen.Scenes.Actions;
using RalsaFen.Scenes.MainScript;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
    public class OniPowerDownSequence : Scene
    {
        private static string[] _glowPalettes;

        /// <summary>
        /// The palette names starting with "oni-explode" are looked up on first use and kept in the
        /// static field for every instance once the lookup returns non-null.
        /// </summary>
        private static string[] glowPalettes
        {
            get
            {
                if(_glowPalettes == null)
                {
                    _glowPalettes = Palette.GetPaletteNamesStartingWith("oni-explode");
                }
                return _glowPalettes;
            }
        }

        /// <summary>
        /// Runs once before the script engine is created.
        /// </summary>
        public override void Setup()
        {
            // These three GetEntity results are discarded here; Script fetches the entities again.
            Yuzu.GetEntity();
            Kiri.GetEntity();
            Akko.GetEntity();
            var oni = Character.GetEntity("Oni") as Oni;

            oni.Emote(new EmoteAnim(2, 1.0, false, true));
            oni.SetAI(null);
            oni.Type = OniType.NoAI;
            Scenes.MainScript.YuzuWhacked.RemoveHazards(Map);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var yuzu = Yuzu.GetEntity() as Entities.Yuzu;
            var kiri = Kiri.GetEntity() as Entities.Kiri;
            var akko = Akko.GetEntity();
            var oni = Character.GetEntity("Oni");

            // Akko's emote and all three palettes are reset first, so the glow loop starts from
            // the default palette.
            akko.Emote(default(EmoteAnim));
            akko.Pal = Palette.DefaultPalette;
            yuzu.Pal = Palette.DefaultPalette;
            oni.Pal = Palette.DefaultPalette;

            // With no sprite there are no pixels to explode over, so the script stops here.
            if(oni.Sprite == null)
            {
                yield break;
            }

            var game = Core.CurrentMode as Game;
            if(game != null)
            {
                game.ClearParticles();
            }

            var boulder = Map.GetLayer("Large boulder the size of a small boulder");
            // Kiri is moved toward the fight. With Width 40, midPoint is 20; with Yuzu at 30,
            // minKiriX is 27. Kiri at 10 walks right to 20, Kiri at 28 walks left to 27, and Kiri
            // at 24 stays put.
            int midPoint = Map.Width / 2;
            var minKiriX = yuzu.X - 3.0;
            if(kiri.X < midPoint)
            {
                var moveRight = MoveEntityTo(kiri, midPoint, Direction.Right, 1.3, null);
                // With DoNotWaitForZeroSpeed set, the move does not wait for Kiri's speed to reach
                // zero. The Friction of 5 set afterwards slows her, and the loop turns her to face
                // the Oni only once SpeedX is 0.
                moveRight.DoNotWaitForZeroSpeed = true;
                yield return moveRight;
            }
            else if(kiri.X > minKiriX)
            {
                var moveLeft = MoveEntityTo(kiri, minKiriX, Direction.Left, 1.3, null);
                moveLeft.DoNotWaitForZeroSpeed = true;
                yield return moveLeft;
            }

            kiri.Friction = 5.0f;

            if(game != null)
            {
                game.ClearParticles();
            }

            yield return Pause(1.0);

            // The LFSR width is the smallest power of two, at least 16, that covers every sprite
            // pixel. Example: a 24x32 sprite is 768 pixels, giving lfsrRange 1024 and bits 10.
            var sizeRequired = oni.Sprite.SizeX * oni.Sprite.SizeY;
            int lfsrRange = 16;
            int bits = 4;
            while(lfsrRange < sizeRequired)
            {
                lfsrRange *= 2;
                bits++;
            }

            // The seed is the game file hash masked to the low 'bits' bits; with lfsrRange 1024 it
            // keeps hash & 1023, so the explosion order follows GameFileHash.
            var lfsr = new LFSR(bits, (uint)(Core.GameState.GameFileHash & (lfsrRange - 1)));

            var exploDuration = TimeSpan.FromSeconds(6.0);
            var exploTime = TimeSpan.Zero;
            var spawnDuration = TimeSpan.FromSeconds(0.2);
            var spawnTime = TimeSpan.Zero;
            string[] glowPals = glowPalettes;
            bool boulderDropped = false;
            // Each pass adds Time.GameElapsed to both timers and yields once, so the loop runs
            // until six seconds of game time have passed.
            while(exploTime < exploDuration)
            {
                if(kiri.SpeedX == 0.0)
                {
                    kiri.Face(oni);
                }

                exploTime += Time.GameElapsed;
                spawnTime += Time.GameElapsed;
                // The modulo below keeps the overshoot past 0.2 s, so 0.23 s becomes 0.03 s and
                // the spawn rate does not drift. A single 0.45 s step still spawns only one
                // explosion.
                if(spawnTime >= spawnDuration)
                {
                    // Skip values that fall outside the sprite.
                    int next;
                    do
                    {
                        // Values past the pixel count are thrown away; since lfsrRange is below twice
                        // sizeRequired, at most about half are dropped.
                        next = (int)lfsr.Shift();
                    }
                    while(next >= sizeRequired);

                    // The index maps row by row onto the sprite: with SizeX 24, index 100 is row
                    // 4, column 4. X is centred on oni.X by subtracting half the width, and each
                    // row is placed at a lower Y than the one before.
                    int y = next / oni.Sprite.SizeX;
                    int x = next % oni.Sprite.SizeX;

                    var position = new Vector2(oni.X + x - (oni.Sprite.SizeX / 2.0), oni.Y - y);
                    spawnTime = TimeSpan.FromTicks(spawnTime.Ticks % spawnDuration.Ticks);
                    Core.SpawnParticle(AssetType.ParticleExplosion, position + new Vector2(0.5, -0.5), true, false, 20);

                    // Pitch up gradually.
                    var shiftPos = (double)next / (sizeRequired - 1);
                    // shiftPos runs from 0 to 1 across the pixel indices, so the pitch goes from
                    // 0.5 for index 0 to 1.5 for the last pixel.
                    Audio.PlaySound(AssetType.SfxExplode, 1.0, 1.0 + shiftPos - 0.5);
                }

                // Get an alpha value that starts a quarter of the way in.
                var alpha = Calc.Alpha(exploTime + exploDuration.Divide(4.0), exploDuration, true);
                // boulderDropped limits the drop call to the first time alpha exceeds 0.5. A
                // missing layer or runtime skips the call but still sets the flag.
                if(alpha > 0.5 && !boulderDropped)
                {
                    boulderDropped = true;
                    if(boulder != null && boulder.Runtime != null)
                    {
                        boulder.Runtime.Call(boulder.Script, "drop");
                    }
                }

                // Use a steep curve.
                var steepAlpha = Math.Pow(alpha, 7.0);
                // The seventh power keeps the default palette for most of the run: with 4
                // palettes, palIdx = floor(-1 + 4.9999 × a^7) stays -1 until a^7 reaches 0.2, or a
                // is about 0.79. The 0.0001 keeps a = 1 from indexing past the end.
                var palIdx = Calc.Floor(Calc.Lerp(-1, glowPals.Length - 0.0001, steepAlpha));
                if(palIdx < 0)
                {
                    oni.Pal = Palette.DefaultPalette;
                }
                else if(palIdx < glowPals.Length)
                {
                    oni.Pal = Palette.GetPalette(glowPals[palIdx]);
                }

                yield return null;
            }

            yield return Pause(0.5);

            Core.SpawnParticle(AssetType.ParticleSpellBreak, new Vector2(oni.X - 0.25, oni.Y - 3.5), true, false, 15);
            oni.Die();

            // End the sequence by bringing the glow back down to zero.
            yield return Pause(0.1, false, alpha =>
            {
                // As alpha goes from 0 to 1, the index falls from the last glow palette to index
                // 0; the next line then restores the default palette.
                oni.Pal = Palette.GetPalette(glowPals[(int)Calc.Lerp(glowPals.Length - 0.0001, 0, alpha)]);
            });
            oni.Pal = Palette.DefaultPalette;

            yield return Pause(0.5);
        }

        protected override void OnFinish()
        {
            // The active player is switched to Yuzu before ChangeScene, ahead of loading the Yuzu
            // final-fight map and the named scene.
            Core.GameState.SwapPlayer(PlayerType.Yuzu, false);

            ChangeScene(Assets.Get<Map>(AssetType.MapFinalFightYuzu), FromName("FinaleOniIsDownYuzuAwakens"));
        }

        /// <summary>
        /// Whether the entire script can be skipped.
        /// </summary>
        public override bool CanSkip
        {
            get
            {
                return false;
            }
        }

        public override bool CanSuppress
        {
            get
            {
                return false;
            }
        }
    }
}
