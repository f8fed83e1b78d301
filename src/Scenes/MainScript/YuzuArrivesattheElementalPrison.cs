/*
 * Plays the scene where Yuzu, as the required player on the "elemental-prison" map, powers five
 * orbs and opens the gate. Setup places Kiri beside Yuzu, shifts Yuzu left, sets all five orbs
 * Unpowered and starts Yuzu's theme. Script moves Yuzu toward Kiri and plays Sequence1. For each
 * orb index 0 to 4, it finds the orb with GetOrb, fades two sprites in and out with palettes built
 * from that orb's colors and powers the orb, while Yuzu's palette follows Akko's animation frame.
 * Gate particles are then removed in pairs before Sequence2, and OnFinish advances with
 * AdvanceToEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaFen.Dialogue;
using Franca.Localization;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Scene 046: Yuzu arrives at the Elemental Prison.
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzuArrivesattheElementalPrison : Scene
    {
        public override string? MapFile => "elemental-prison";

        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        /// <summary>
        /// Order key for scene 046's first sequence; the nested class name also appears in each
        /// voice-over key built in FillLines.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 046, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// Speakers do not alternate here: Kiri has LineID7 and LineID8 back to back and Akko
            /// has LineID10 and LineID11, and FillLines passes the same speaker names in the same
            /// order.
            /// </summary>
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID1 = "Yuzu, you’re here!";
            [LocMetadata("Character", "Yuzu")]
            [Localizable(false)]
            public static string LineID2 = "I am! I’m here to rescue you, Akko.";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID3 = "It’s about time…";
            [LocMetadata("Character", "Yuzu")]
            [Localizable(false)]
            public static string LineID4 = "Time to stop you!";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID5 = "Yuzu, wait! Kiri isn't the one who captured me!";
            [LocMetadata("Character", "Yuzu")]
            [Localizable(false)]
            public static string LineID6 = "She’s not?";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID7 = "No! I’ve been trying to help Akko get out of the prison since she was captured.";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID8 = "Once we free her I’ll explain everything.";
            [LocMetadata("Character", "Yuzu")]
            [Localizable(false)]
            public static string LineID9 = "Okay! What do I need to do?";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID10 = "Well, Kiri already placed the keys into the statue.";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID11 = "So I just need to use my magic to help you project your elemental attunement onto them to complete the process.";
            [LocMetadata("Character", "Yuzu")]
            [Localizable(false)]
            public static string LineID12 = "Nobody told me that the keys were orbs... Oh right, focus. I’m on it!";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                // Keys follow Namespace.Scene+Sequence1.LineIDn, as in scene 054, so renaming this
                // class, the nested class or a field changes which voice file is requested.
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID5))));
                lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID6))));
                lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID7))));
                lines.Add(new DialogInfo(LineID8, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID8))));
                lines.Add(new DialogInfo(LineID9, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID9))));
                lines.Add(new DialogInfo(LineID10, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID10))));
                lines.Add(new DialogInfo(LineID11, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID11))));
                lines.Add(new DialogInfo(LineID12, "Yuzu", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence1)+"."+nameof(LineID12))));

            }
        }

        /// <summary>
        /// A one-line sequence that Script plays only after the gate particles are cleared and
        /// Yuzu's emote has ended.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 046, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID1 = "Now that we’ve freed Akko, it’s time to tell you what really happened…";

            public Sequence2(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(YuzuArrivesattheElementalPrison)+"+"+nameof(Sequence2)+"."+nameof(LineID1))));
            }
        }

        // Getting the orb of the Elemental Prison
        private static ElementalOrb GetOrb(MapInstance? map, int index)
        {
            // Returns the first ElementalOrb whose Element equals index, or null when the map, its
            // entity list or a match is missing; e.g. index 3 returns the first orb with Element
            // 3, and a later orb with the same element is never returned.
            if (map?.Entities == null)
            {
                return null;
            }

            foreach (var entity in map.Entities)
            {
                if (entity is not ElementalOrb b)
                {
                    continue;
                }
                if (b.Element == index)
                {
                    return b;
                }
            }

            return null;
        }

        public override void Setup()
        {
            var akko = Akko.GetEntity();
            var kiri = Kiri.GetEntity();
            var yuzu = Yuzu.GetEntity();
            // The camera is centered before Yuzu is moved, so it uses her original X; e.g. Yuzu at
            // 20 and Akko at 40 gives x 30.
            CenterCameraOn((yuzu.Position + akko.Position) / 2);
            kiri.X = yuzu.X + 4;
            kiri.Y = yuzu.Y;
            yuzu.Face(kiri);
            yuzu.Visible = true;
            // Yuzu faces Kiri while Kiri stands 4 units to her right, then is shifted so the gap
            // becomes 17.5 (4 + 13.5), leaving room for the run in Script.
            yuzu.X -= 13.5;
            // All five orbs start Unpowered; Script sets Powered on each orb it finds.
            ElementalPrison.Initialize(Map, false, EleOrbState.Unpowered,
                EleOrbState.Unpowered, EleOrbState.Unpowered, EleOrbState.Unpowered,
                EleOrbState.Unpowered);

            // Music playing of scene
            PlayMusic(AssetType.MusThemeYuzu, true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var akko = Akko.GetEntity();
            var kiri = Kiri.GetEntity();
            var yuzu = Yuzu.GetEntity();

            // Yuzu jumps once before moving, and the target X is read now, so the destination is 2
            // units right of where Setup left her.
            yuzu.Jump();
            // The callback keeps Yuzu jumping and running, forces full Ki speed when she is a
            // Player, and zeroes her horizontal speed once her X reaches 4 units short of Kiri's.
            yield return MoveEntityTo(yuzu, yuzu.X + 2, Direction.Right, 1.35, e =>
            {
                e.Jump(true);
                e.Run();
                if (e is Player p)
                {
                    p.ForceMaxKiSpeed();
                }
                if (e.X >= kiri.X - 4)
                {
                    e.SpeedX = 0;
                }
            });

            // Runs when the iterator resumes after the move action, so Kiri turns toward wherever
            // Yuzu is at that point.
            kiri.Face(yuzu);

            yield return Dialogue(new Sequence1("Yuzu"));

            yuzu.Face(Direction.Left);
            yield return Pause(0.5);
            akko.Emote(new EmoteAnim(4, 0.67));
            // Yuzu's palette is picked from YuzuHealPalettes by Akko's animation frame modulo the
            // list length, e.g. frame 7 with 3 palettes gives index 1; the callback ignores its
            // double argument and is passed to the pauses of the orb sequence.
            string[] healPals = AIOniFinal.YuzuHealPalettes;
            Action<double> setYuzuPalette = _ => yuzu.Pal = Palette.GetPalette(healPals[(int)Calc.Mod(akko.AnimFrame, healPals.Length)]);
            yield return Pause(0.5, false, setYuzuPalette);
            // One pass per orb index 0 to 4; the pauses in each pass add up to 2.6 (0.5, four
            // fades of 0.1, 0.4, 0.5, three fades of 0.1, 0.5).
            for (int i = 0; i < 5; ++i)
            {
                yield return Pause(0.5, false, setYuzuPalette);
                var orb = GetOrb(Map, i);
                // Colors come from the palette named by the orb index; when that lookup fails,
                // palColors falls back to its default value.
                if (!Palette.TryGetPaletteColors(Palette.GetPalette($"ep-orb{i}"), out var palColors))
                {
                    palColors = default;
                }
                AssetType eleAsset;
                AssetType yuzuAsset;
                Vector2 offset;
                bool flipped;
                // Index 0 takes the default branch, which also covers any value past 4, so all
                // four variables are always assigned; each case picks the element sprite, Yuzu's
                // form sprite, an offset from the orb and whether Yuzu's sprite is flipped.
                switch (i)
                {
                    default:
                        eleAsset = AssetType.EarthPowerUpSprite;
                        yuzuAsset = AssetType.YuzuEarthSprite;
                        offset = new Vector2(3, -4);
                        flipped = false;
                        break;
                    case 1:
                        eleAsset = AssetType.WaterPowerUpSprite;
                        yuzuAsset = AssetType.YuzuSharkSprite;
                        offset = new Vector2(-2.625, -4.0);
                        flipped = true;
                        break;
                    case 2:
                        eleAsset = AssetType.IcePowerUpSprite;
                        yuzuAsset = AssetType.YuzuSnowSprite;
                        offset = new Vector2(2.625, -6.375);
                        flipped = false;
                        break;
                    case 3:
                        eleAsset = AssetType.AirPowerUpSprite;
                        yuzuAsset = AssetType.YuzuBirdSprite;
                        offset = new Vector2(-2.25, -6.375);
                        flipped = true;
                        break;
                    case 4:
                        eleAsset = AssetType.FirePowerUpSprite;
                        yuzuAsset = AssetType.YuzuDragonSprite;
                        offset = new Vector2(0.125, -8.1875);
                        flipped = true;
                        break;
                }
                // When no orb with this element is found, both sprites are placed relative to Yuzu
                // instead, and no orb is powered later in the pass.
                var o = orb?.Position ?? yuzu.Position;
                var eleParticle = Core.SpawnParticle(eleAsset, o + offset, false, true, 0, false, false);
                var yuzuParticle = Core.SpawnParticle(yuzuAsset, o + new Vector2(0.1875, -3.5), false, true, 0, flipped, false);
                Audio.PlaySound(AssetType.SfxReveal, 0.75);
                for (int j = 0; j < 4; ++j)
                {
                    // The fade-in shifts orb colors in from the top: j 0 puts color 4 in slot 1, j
                    // 1 puts colors 3 and 4 in slots 1 and 2, and j 3 fills slots 1 to 4 with
                    // colors 1 to 4; slot 0 stays transparent.
                    var pal = Palette.RegisterPalette(new(Color.Transparent, palColors[4 - j], j >= 1 ? palColors[5 - j] : Color.Transparent, j >= 2 ? palColors[6 - j] : Color.Transparent, j >= 3 ? palColors[7 - j] : Color.Transparent));
                    Palette.UpdatePaletteTexture();
                    if (eleParticle.Value != null)
                    {
                        eleParticle.Value.Palette = pal;
                    }
                    if (yuzuParticle.Value != null)
                    {
                        yuzuParticle.Value.Palette = pal;
                    }
                    yield return Pause(0.1, false, setYuzuPalette);
                }
                yield return Pause(0.4, false, setYuzuPalette);
                // Only a found orb is powered and plays the shield sound; the sprite fades run
                // either way.
                if (orb != null)
                {
                    Audio.PlaySound(AssetType.SfxShield, 2, 0.75);
                    orb.Powered = true;
                }
                yield return Pause(0.5, false, setYuzuPalette);
                for (int j = 0; j < 3; ++j)
                {
                    // The fade-out empties slots from the low end: slot 1 is always transparent, j
                    // 0 keeps colors 2 to 4 in slots 2 to 4, j 1 keeps colors 3 and 4, and j 2
                    // keeps only color 4.
                    var pal = Palette.RegisterPalette(new(Color.Transparent, Color.Transparent, j >= 1 ? Color.Transparent : palColors[2], j >= 2 ? Color.Transparent : palColors[3], j >= 3 ? Color.Transparent : palColors[4]));
                    Palette.UpdatePaletteTexture();
                    if (eleParticle.Value != null)
                    {
                        eleParticle.Value.Palette = pal;
                    }
                    if (yuzuParticle.Value != null)
                    {
                        yuzuParticle.Value.Palette = pal;
                    }
                    yield return Pause(0.1, false, setYuzuPalette);
                }
                if (eleParticle.Value != null)
                {
                    eleParticle.Value.Dead = true;
                }
                if (yuzuParticle.Value != null)
                {
                    yuzuParticle.Value.Dead = true;
                }
                yield return Pause(0.5, false, setYuzuPalette);
            }
            // Clearing Akko's emote and resetting Yuzu's palette after the loop ends the heal
            // color cycling.
            akko.Emote(default);
            yuzu.Pal = Palette.DefaultPalette;
            yield return Pause(0.33);
            yuzu.Face(Direction.Right);
            // The gate is opened only when the current mode is a Game; otherwise the script goes
            // straight to Yuzu's emote.
            if (Core.CurrentMode is Game g)
            {
                var gateSprite = Assets.Get<ISprite>(AssetType.ParticleElePrisonGate);
                // Live particles using the prison gate sprite are ordered by X ascending, then by
                // Y descending for equal X, which fixes the order in which they vanish.
                var gateParticles = g.Particles.Where(p => p.Value != null && !p.Value.Dead && p.Value.Sprite == gateSprite)
                    .OrderBy(p => p.Value.Position.X).ThenByDescending(p => p.Value.Position.Y).ToList();
                for (int i = 0; i < gateParticles.Count; ++i)
                {
                    var gateP = gateParticles[i];
                    if (gateP.Value != null)
                    {
                        gateP.Value.Dead = true;
                        // A douse sound plays on indices 0, 4, 8 and so on, and a 0.05 pause
                        // follows each odd index, so particles vanish two at a time; 8 particles
                        // give 2 sounds and 4 pauses.
                        if (i % 4 == 0)
                        {
                            Audio.PlaySound(AssetType.SfxDouse,2, Player.GetRandomPitch(1.1));
                        }
                        if (i % 2 == 1)
                        {
                            yield return Pause(0.05);
                        }
                    }
                }
            }
            yuzu.Emote(new EmoteAnim(1, TimeSpan.FromSeconds(1), 1.0, false, false));
            // Yielding null on each step holds the script until Yuzu's emote ends, so Sequence2
            // starts only after it.
            while (yuzu.IsEmoting)
            {
                yield return null;
            }

            // Sequence2 is told from Yuzu's point of view, like Sequence1.
            yield return Dialogue(new Sequence2("Yuzu"));
        }

        protected override void OnFinish()
        {
            new AdvanceToEnd().Finish();
        }
    }
}
