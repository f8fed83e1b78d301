/*
 * Plays the scene where Kiri, after a victory pose, charges the oni and is knocked back beside
 * Akko in slowed time, and then Akko starts healing her. Setup places Kiri and Yuzu to Akko's
 * left. Script yields one action per step: dialogue, a parallel run-and-dialogue action, or null
 * to wait a frame. During the knockback, DoHitAnim runs once per frame and shares the TimeSlow
 * value kept in step on Kiri and Yuzu. PowerDownKiri is called at the moment of impact and again
 * from OnFinish, which also clears the dialog manager overrides and moves to the Yuzu final fight
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Scenes.Actions;
using RalsaFen.Sprites;

namespace RalsaFen.Scenes.MainScript
{
    public class FinaleKiriIsDown : Scene
    {
        public override string MapFile
        {
            get
            {
                return "oniff";
            }
        }

        public override PlayerType? RequiredPlayer { get { return PlayerType.Yuzu; } }

        /// <summary>
        /// Assumes Yuzu, Kiri and Akko all exist. Kiri ends up 5.5 units left of Akko, 2 left of
        /// Yuzu; with Akko at X = 20, Yuzu is at 16.5 and Kiri at 14.5.
        /// </summary>
        public override void Setup()
        {
            Yuzu yuzu = Yuzu.GetEntity() as Yuzu;
            Kiri kiri = Kiri.GetEntity() as Kiri;
            Entity akko = Akko.GetEntity();

            yuzu.X = akko.X - 3.5;
            kiri.X = yuzu.X - 2;

            kiri.ChangeSprite(true);
            kiri.ChangeState(kiri.State, true);
            kiri.DrawOrder = SpriteDrawOrder.Foreground;
        }

        /// <summary>
        /// TimeSlow given to both Kiri and Yuzu at the moment of the first hit.
        /// </summary>
        private const double bounceOffTimeSlow = 0.35;
        /// <summary>
        /// Makes the dust particle and douse sound in DoHitAnim happen only once per scene
        /// instance, on the first frame Kiri is grounded and not moving upward.
        /// </summary>
        private bool skidParticleSpawned = false;

        /// <summary>
        /// Per-frame knockback step. It lowers the shared TimeSlow by 0.5 per real second, computed
        /// from Yuzu's value and written to both. It also picks Kiri's emote from her motion. While
        /// Kiri is airborne with SpeedY zero or negative (the sign used for the launches in
        /// Script), the value may not drop below 0.45. Example: starting at 1 with 1/60 s real
        /// frames, each frame removes about 0.0083, so reaching the 0.45 floor takes about 1.1 real
        /// seconds.
        /// </summary>
        private void DoHitAnim(Kiri kiri, Yuzu yuzu)
        {
            if (kiri.OnGround && kiri.SpeedY >= 0)
            {
                // Grounded and not rising: decay all the way toward 0, and pass a default
                // EmoteAnim in place of the airborne frames.
                yuzu.TimeSlow = kiri.TimeSlow = Math.Max(0, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                kiri.Emote(default(EmoteAnim));
                if (!skidParticleSpawned)
                {
                    skidParticleSpawned = true;
                    Core.SpawnParticle(AssetType.ParticleBigPangoDust, kiri.Position, false, false, 10, false, false);
                    Audio.PlaySound(AssetType.SfxDouse, 2, 0.5, false);
                }
            }
            else
            {
                // Positive SpeedY gets no floor; zero or negative SpeedY keeps at least
                // whackedTimeSlow.
                if (kiri.SpeedY > 0)
                {
                    yuzu.TimeSlow = kiri.TimeSlow = Math.Max(0, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                }
                else
                {
                    yuzu.TimeSlow = kiri.TimeSlow = Math.Max(whackedTimeSlow, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                }
                // The emote is only replaced when none is playing: frame 1 while SpeedY is
                // negative, frame 2 otherwise.
                if (!kiri.IsEmoting)
                {
                    kiri.Emote(new EmoteAnim(kiri.SpeedY < 0 ? 1 : 2, 1, false, false));
                }
            }
        }

        private const double whackedTimeSlow = 0.45;

        private const double timeSpeedUpScalar = 0.5;

        /// <summary>
        /// Returns at once for a null Kiri. If she is not in KiriDefault or is riding a vehicle, it
        /// removes the vehicle, plays the poof sound and power-down particle one unit above her,
        /// and resets her state. If she is already in default state on foot, it does nothing, so
        /// the later call from OnFinish adds no second effect unless her state changed in between.
        /// </summary>
        private void PowerDownKiri(Kiri kiri)
        {
            if (kiri == null)
            {
                return;
            }
            if (kiri.State != PlayerState.KiriDefault || kiri.Vehicle != null)
            {
                kiri.ExitAndDespawnVehicle();
                Player.PlayPoofSound();
                Core.SpawnParticle(ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticlePowerDown), new Vector2(kiri.X, kiri.Y - 1), true, false, 8, false, false));
                kiri.State = PlayerState.KiriDefault;
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            Yuzu yuzu = Yuzu.GetEntity() as Yuzu;
            Kiri kiri = Kiri.GetEntity() as Kiri;
            Entity akko = Akko.GetEntity();
            Oni oni = Character.GetEntity("Oni", true) as Oni;

            double victory_anim_speed = kiri == null ? 1 : kiri.VictoryAnimSpeed;
            // The loop yields frame by frame until the emote either ends or reports
            // IsEmotePermaFrozen, so the first dialogue opens on the held pose.
            kiri.Emote(new EmoteAnim(2, TimeSpan.FromSeconds(-1), victory_anim_speed, false, false));
            while (kiri.IsEmoting && !kiri.IsEmotePermaFrozen)
            {
                yield return null;
            }

            yield return Dialogue(new Sequence1("Kiri", true));

            kiri.StopEmoting();
            // Slows Kiri to 0.85 but keeps her current CustomScalar.
            kiri.SpeedScalar = new SpeedScalar(0.85, (double)kiri.SpeedScalar.CustomScalar);
            DialogManager akkoDialog = Dialogue(new Sequence2("Akko", true));
            // Target is 5 units right of the oni, facing left. The delegate makes Kiri run at
            // forced maximum ki speed.
            MoveEntityTo kiriMove = MoveEntityTo(kiri, oni.X + 5, Direction.Left, delegate (Entity e)
            {
                kiri.Run();
                kiri.ForceMaxKiSpeed(false);
            });
            // Set so the move does not wait for Kiri's speed to reach zero; she should still be
            // running when the follow-up attack starts.
            kiriMove.DoNotWaitForZeroSpeed = true;
            List<ParallelActionInfo> parallelActions = new List<ParallelActionInfo>()
            {
                { new ParallelActionInfo(akkoDialog, true) },
                { new ParallelActionInfo(kiriMove, false) },
            };
            // Fast text (0.025 s per character), a 0.3 s in-animation and a hidden cursor, each
            // scoped to the parallel action. OnFinish also clears these same settings.
            using (Core.DialogManager.SetCustomAnimDuration(0.025, DialogManager.AnimType.TimePerChar))
            {
                using (Core.DialogManager.SetCustomAnimDuration(0.3, DialogManager.AnimType.InAnim))
                {
                    using (Core.DialogManager.SetShowCursor(false))
                    {
                        yield return new ParallelActions(parallelActions);
                    }
                }
            }

            kiri.SpeedScalar = new SpeedScalar(0.95, 1);
            kiri.ForceAttack(KiriAttacks.Instance.FollowUp, false);
            // Waits until Kiri, moving left, is within 1.25 units of the oni. With the oni at X =
            // 10, she must reach X ≤ 11.25.
            while (kiri.X > oni.X + 1.25)
            {
                yield return null;
            }

            kiri.SpeedScalar = new SpeedScalar(1, 1);
            kiri.TimeSlow = yuzu.TimeSlow = bounceOffTimeSlow;
            // Must come before PowerDownKiri, which resets the state to KiriDefault.
            if (kiri.State == PlayerState.KiriScarf)
            {
                Core.Achievements.Unlock(Achievement.GetAchievement("SCARF_PERCENT"));
            }
            PowerDownKiri(kiri);
            kiri.CancelMeleeAttack();
            kiri.ForceAttack(KiriAttacks.Instance.None, true);
            kiri.SetSprite(Assets.Get<ISprite>(AssetType.KiriInjuredSprite));
            kiri.Emote(new EmoteAnim(2, 1, false, false));
            // Positive SpeedX sends Kiri back to the right at three quarters of her max
            // acceleration. The upward speed is smaller than the second launch below.
            kiri.SpeedX = (Physics.GetMaxAccel(kiri) * 3.0 / 4.0);
            kiri.SpeedY = -0.07687499999999999;
            kiri.Ground(false, false);
            // Kiri stays in her knocked-back pose until this first small hop lands; then she is
            // stopped while the oni plays emote 8.
            while (!kiri.OnGround)
            {
                yield return null;
            }

            kiri.SpeedX = 0;
            oni.Emote(new EmoteAnim(8, 1, false, false));
            while (oni.IsEmoting)
            {
                yield return null;
            }

            // Second, larger launch at full max acceleration. TimeSlow is raised to 1 so DoHitAnim
            // can lower it from there.
            kiri.SpeedX = Physics.GetMaxAccel(kiri);
            kiri.SpeedY = -0.17911874999999997;
            kiri.Emote(new EmoteAnim(1, 1, false, false));
            kiri.TimeSlow = yuzu.TimeSlow = 1;
            oni.Emote(new EmoteAnim(9, 1, false, false));
            Audio.PlaySound(AssetType.SfxHit2, 2, 1, false);
            // DoHitAnim keeps running through oni emotes 9 and 10 and until Kiri stops sliding.
            while (oni.IsEmoting)
            {
                DoHitAnim(kiri, yuzu);
                yield return null;
            }

            oni.Emote(new EmoteAnim(10, 0.25, false, false));
            while (oni.IsEmoting)
            {
                DoHitAnim(kiri, yuzu);
                yield return null;
            }

            // Exits only when SpeedX is exactly 0. Besides Kiri stopping on her own, the clamp
            // below forces this when she would pass 1 unit left of Akko. With Akko at X = 20, Kiri
            // is held at X = 19.
            while (kiri.SpeedX != 0)
            {
                DoHitAnim(kiri, yuzu);
                if (kiri.X > akko.X - 1)
                {
                    kiri.X = akko.X - 1;
                    kiri.SpeedX = 0;
                }
                yield return null;
            }

            // Finishes lowering TimeSlow after Kiri stops. Math.Max lands it on exactly 0, which
            // the != test needs to end. From 0.45 this takes 0.9 real seconds.
            while (kiri.TimeSlow != 0)
            {
                kiri.TimeSlow = yuzu.TimeSlow = Math.Max(0, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                yield return null;
            }

            yuzu.Face(akko);
            yield return Dialogue(new Sequence3("Akko", true));

            akko.Emote(new EmoteAnim(4, 0.67, false, true));
            // On each dialog tick during Sequence4, Kiri's palette follows Akko's animation frame.
            // The frame is wrapped by Calc.Mod to index KiriHealPalettes; with 3 palettes, frame 7
            // selects index 1. OnFinish also sets OnTick to null.
            using (Core.DialogManager.SetOnTick(delegate
            {
                var heal_palettes = AIOniFinal.KiriHealPalettes;
                kiri.Pal = Palette.GetPalette(heal_palettes[(int)Calc.Mod(akko.AnimFrame, heal_palettes.Length)]);
            }))
            {
                yield return Dialogue(new Sequence4("Akko", true));
            }
        }

        /// <summary>
        /// Hands control back to Yuzu, clears every dialog manager override this scene sets, and
        /// powers Kiri down again with a fresh, null-checked lookup before loading the Yuzu final
        /// fight map.
        /// </summary>
        protected override void OnFinish()
        {
            Core.GameState.SwapPlayer(PlayerType.Yuzu, false);
            Core.DialogManager.ShowCursor = true;
            Core.DialogManager.OnTick = null;
            Core.DialogManager.CustomInAnimDuration = null;
            Core.DialogManager.CustomTimePerChar = null;
            PowerDownKiri(Kiri.GetEntity() as Kiri);
            ChangeScene(Assets.Get<RalsaFen.Maps.Map>(AssetType.MapFinalFightYuzu), null);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 065, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "You!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Each line pairs its text and speaker with a voice file. The file is looked up by a
            /// key that spells out this nested class and field name in full, so the key must be
            /// edited by hand if either is renamed.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence1.LineID1")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 065, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID1 = "Kiri wait!";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence2.LineID1")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 065, Sequence 03")]
        public class Sequence3 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID1 = "Kiri, you need to sit still while I heal you!";

            [Localizable(false)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID2 = "I’m fine, Akko!";

            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID3 = "You’re not fine, Kiri! Now let me heal you! You still owe me that date, after all.";

            public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence3.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence3.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence3.LineID3")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 065, Sequence 04")]
        public class Sequence4 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID1 = "Kamino is using his soul sphere to empower the oni. If you hit it enough times, you’ll disrupt his spell.";

            [Localizable(false)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID2 = "Until I finish healing Kiri, it’s up to you.";

            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 = "Easy-peasy! I’ll be done in two shakes of a tail!";

            public Sequence4(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence4.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence4.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.FinaleKiriIsDown+Sequence4.LineID3")));
            }
        }
    }
}
