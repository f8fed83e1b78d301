/*
 * Plays Yuzu being struck by the Oni in slow motion, with Kiri running in to catch and carry her.
 * Setup freezes the Oni on its ground emote, slows Yuzu, makes her unkillable and clears hazards.
 * Script waits out Oni emotes while the time slow eases from 0.9 down to 0.35. After the hit, it
 * calls DoHitAnim every frame. DoHitAnim moves Kiri under the falling Yuzu using fall state kept
 * in fields, until the catch. OnFinish swaps the player to Kiri and loads the final fight.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.Scenes.MainScript
{
    public class YuzuWhacked : Scene
    {
        public override void Setup()
        {
            var oni = Character.GetEntity("Oni");
            oni.Emote(new EmoteAnim((int)OniAnim.Ground, 2.5));
            oni.SetAI(null);
            var yuzu = Yuzu.GetEntity() as Yuzu;
            yuzu.TimeSlow = initialTimeSlow;
            yuzu.CanBeKilled = false;
            Hitstop.Stop(1);

            RemoveHazards(Map);
        }

        /// <summary>
        /// Clears particles only when the current mode is a Game. Spearmen die with their death
        /// audio already marked as played, and boulders stop colliding.
        /// </summary>
        public static void RemoveHazards(MapInstance map)
        {
            if (Core.CurrentMode is Game game)
                game.ClearParticles();

            foreach (var entity in map.Entities)
            {
                if (entity is Spearman spear)
                {
                    spear.DeathAudioPlayed = true;
                    spear.Die();
                }

                if (entity is Boulder boulder)
                    boulder.CanCollide = false;
            }

            var largeBoulder = map.GetLayer("Large boulder the size of a small boulder");
            // The layer is interrupted only when its offset lies from -4 up to, but not including,
            // the map width and height, and it has a runtime. An X offset of -5 leaves it
            // untouched.
            if (largeBoulder != null &&
                largeBoulder.Offset.X >= -4 && largeBoulder.Offset.X < map.Width &&
                largeBoulder.Offset.Y >= -4 && largeBoulder.Offset.Y < map.Height &&
                largeBoulder.Runtime != null)
            {
                largeBoulder.Blocks = false;
                largeBoulder.Runtime.Call(largeBoulder.Script, "interrupt");
            }
        }

        private const double initialTimeSlow = 0.9;
        private const double fallingTimeSlow = 0.35;
        private const double timeSpeedUpScalar = 0.33;

        /// <summary>
        /// Fall state shared by the DoHitAnim calls: Kiri's start position and Yuzu's initial
        /// height above Kiri, both captured once when the fall begins.
        /// </summary>
        Vector2 kiriFrom;
        double yuzuHeight;
        bool yuzuFalling = false;
        bool yuzuCaught = false;

        private void KiriCarryYuzu(Yuzu yuzu, Kiri kiri)
        {
            Entity.SetCarriedEntityPosition(kiri, yuzu);
        }

        void DoHitAnim(Yuzu yuzu, Kiri kiri)
        {
            // The frame work starts once SpeedY is no longer negative. Yuzu is launched with
            // negative SpeedY, so this is when her rise ends.
            if (yuzu.SpeedY >= 0)
            {
                if (!yuzuFalling)
                {
                    yuzuFalling = true;
                    kiriFrom = kiri.Position;
                    yuzuHeight = Math.Abs(yuzu.Position.Y - kiri.Position.Y);
                }

                if (yuzuCaught)
                {
                    Entity.SetCarriedEntityPosition(kiri, yuzu);
                    return;
                }

                if (yuzu.OnGround)
                {
                    // The catch happens only once: this block sets SpeedX to 0, so it cannot run
                    // again. Kiri is placed under Yuzu and given physics and half her max speed,
                    // and Yuzu is marked caught.
                    if (yuzu.SpeedX != 0)
                    {
                        yuzu.SpeedX = 0;
                        yuzu.ApplyPhysics = false;
                        kiri.X = yuzu.X;
                        kiri.ApplyPhysics = true;
                        kiri.CanCollide = true;
                        kiri.GravityScalar = 1;
                        kiri.SpeedX = -Physics.GetMaxAccel(kiri) * 0.5;
                        Entity.SetCarriedEntityPosition(kiri, yuzu);
                        yuzuCaught = true;
                        Audio.PlaySound(AssetType.SfxDouse, 2, 0.5);
                    }
                }
                else
                {
                    // progress is the share of the initial gap that has closed. With a starting
                    // gap of 8 and a current gap of 6, progress is 0.25, and Kiri sits a quarter
                    // of the way from her start X to Yuzu's X.
                    var progress = 1.0 - Math.Abs(yuzu.Position.Y - kiri.Position.Y) / yuzuHeight;
                    kiri.ForceMaxKiSpeed(false);
                    kiri.SpeedX = -Physics.GetMaxAccel(kiri);
                    kiri.X = Calc.Lerp(kiriFrom.X, yuzu.X, progress);

                    if (progress > 0.25)
                    {
                        var whacked = Assets.Get<ISprite>(AssetType.YuzuInjuredSprite);
                        // The sprite comparison makes the poof and the sprite swap happen only
                        // once.
                        if (yuzu.Sprite != whacked)
                        {
                            Player.PlayPoofSound();
                            Core.SpawnParticle(ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticlePowerDown), new Vector2(yuzu.X, yuzu.Y - 1), true, false, 8, false, false));
                            yuzu.SetSprite(whacked);
                            yuzu.Emote(default(EmoteAnim));
                        }
                    }

                    // Past the halfway point, Kiri is forced into a ground slide.
                    if (progress > 0.5)
                        kiri.ForceAttack(KiriAttacks.Instance.GroundSlide);
                }
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var yuzu = Yuzu.GetEntity() as Yuzu;
            var kiri = Kiri.GetEntity() as Kiri;
            var akko = Akko.GetEntity();
            var oni = Character.GetEntity("Oni");

            // Each frame, the time slow falls by the real seconds elapsed times 0.33, floored at
            // 0.35. Starting from 0.9, it reaches 0.57 after one real second and the floor after
            // about 1.67 s.
            while (oni.IsEmoting)
            {
                yuzu.TimeSlow = Math.Max(fallingTimeSlow, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                yield return null;
            }

            oni.Emote(new EmoteAnim((int)OniAnim.MinionMontage, 1));
            Audio.PlaySound(AssetType.SfxHit2, 2);

            if (yuzu.IsSuper)
                yuzu.StopSuperFox();

            var whacked = Assets.Get<ISprite>(AssetType.YuzuInjuredSprite);
            // A powered-up state or a vehicle is undone with a poof. The fox form instead switches
            // straight to the injured sprite.
            if (yuzu.State > PlayerState.YuzuDefault || yuzu.Vehicle != null)
            {
                yuzu.ExitAndDespawnVehicle();
                Player.PlayPoofSound();
                Core.SpawnParticle(ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticlePowerDown), new Vector2(yuzu.X, yuzu.Y - 1), true, false, 8, false, false));
                yuzu.ChangeStateDefault(true);
            }
            else if (yuzu.State == PlayerState.YuzuFox)
                yuzu.SetSprite(whacked);

            yuzu.CancelMeleeAttack();
            // The flat-on-back emote is used only when the injured sprite was not set.
            if (yuzu.Sprite != whacked)
                yuzu.Emote(new EmoteAnim((int)YuzuAnim.FlatOnBack, 1, false, true));
            yuzu.SpeedX = Physics.GetMaxAccel(yuzu);
            yuzu.SpeedY = -0.07687499999999999;
            yuzu.Ground(false, false);
            akko.Emote(default(EmoteAnim));

            kiri.Pal = Palette.DefaultPalette;
            kiri.SetSprite(Assets.Get<ISprite>(AssetType.KiriSprite));

            while(oni.IsEmoting)
            {
                yuzu.TimeSlow = Math.Max(fallingTimeSlow, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                DoHitAnim(yuzu, kiri);
                yield return null;
            }

            oni.Emote(new EmoteAnim((int)OniAnim.WindingUpRoar, 0.25));

            while (oni.IsEmoting)
            {
                yuzu.TimeSlow = Math.Max(fallingTimeSlow, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                DoHitAnim(yuzu, kiri);
                yield return null;
            }

            // The floor comes from Math.Max, so exact equality with fallingTimeSlow is reachable.
            // The loop also waits for Yuzu to stop and touch ground.
            while (yuzu.TimeSlow != fallingTimeSlow || yuzu.SpeedX != 0 || !yuzu.OnGround)
            {
                yuzu.TimeSlow = Math.Max(fallingTimeSlow, yuzu.TimeSlow - Time.RealElapsed.TotalSeconds * timeSpeedUpScalar);
                DoHitAnim(yuzu, kiri);
                yield return null;
            }

            DoHitAnim(yuzu, kiri);

            // Keeps calling DoHitAnim until Yuzu is caught and Kiri has slowed to a stop.
            while (!yuzuCaught || kiri.SpeedX != 0)
            {
                DoHitAnim(yuzu, kiri);
                yield return null;
            }

            yuzu.TimeSlow = 0;

            // Kiri walks to 6 units left of Akko. The callback re-seats Yuzu on her each step.
            yield return MoveEntityTo(kiri, akko.X - 6, Direction.Right, e => KiriCarryYuzu(yuzu, kiri));
            // After the walk, Yuzu is aligned to Kiri's Y and nudged 0.125 to the right.
            yuzu.Y = kiri.Y;
            yuzu.X += 0.125;

            yield return Pause(0.5, true);
        }

        protected override void OnFinish()
        {
            // The player swap comes before the scene change, so the final fight starts with Kiri.
            Core.GameState.SwapPlayer(PlayerType.Kiri, false);
            ChangeScene(Assets.Get<Map>(AssetType.MapFinalFightKiri), Scene.FromName("FinaleYuzuGetsKnockedDown"));
        }

        public override bool CanSkip => false;
        public override bool CanSuppress => false;
    }
}
