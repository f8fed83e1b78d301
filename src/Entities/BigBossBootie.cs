/*
 * Runs a boss fight made of three entities: the invincible BigBossBootie, a BootKarakasa rider
 * that it spawns on its first Update, and a BigBossBootieKey that it carries beside it. Each
 * Update the boss moves the rider between two heights and places both minions relative to itself
 * after base.Update. It counts rider hits through MinionDamaged, and the third hit starts the
 * death sequence. TickAI lets the AIBigBossBoot jump only while the rider is fully raised. The key
 * is a platform whose animation rate and palette are driven by ShineKey and SpinDown, and it dies
 * once the boss has shown sixteen explosions.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class BigBossBootieKey : TileEntity, IBoss
    {
        private static string[] _shinePalettes;

        /// <summary>
        /// The palette names are looked up on the first read and cached for every key; if the
        /// lookup returns null, the next read tries again.
        /// </summary>
        private static string[] shinePalettes
        {
            get
            {
                if (_shinePalettes == null)
                    _shinePalettes = Palette.GetPaletteNamesStartingWith("bigkey-flash");

                return _shinePalettes;
            }
        }

        /// <summary>
        /// Adds the fields that GetFields returns for this type to the list, then hands the list on
        /// to the base class's GatherFields.
        /// </summary>
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields) => base.GatherFields(fields.Add(typeof(BigBossBootieKey).GetFields(PubPrivInst)));

        public BigBossBootieKey(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        { }

        /// <summary>
        /// animScalar is the value given to SpeedScalar's second component on each Animate;
        /// defaultAnimScalar keeps the starting 1.25 as the level that the rate returns to after a
        /// shine.
        /// </summary>
        double animScalar = 1.25;
        double defaultAnimScalar;

        public BigBossBootieKey(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.BigBossBootieKeySprite), data, pos)
        {
            CanMirror = true;
            IsPlatform = true;
            HasPhysicsVolume = true;

            defaultAnimScalar = animScalar;
        }

        protected override double GetDeathFadeScalar() => BigBossBootie.DeathFadeScalar;

        private bool spinningDown;
        /// <summary>
        /// This is permanent: nothing clears spinningDown, so from then on Animate takes the
        /// wind-down branch and ignores any shine.
        /// </summary>
        public void SpinDown()
        {
            spinningDown = true;
        }

        private bool shining;
        private TimeSpan shineStart, shineDuration;
        const double shineSeconds = 2.5d;
        /// <summary>
        /// Restarts the 2.5 second shine from the current game time, even if a shine is already
        /// running.
        /// </summary>
        public void Shine()
        {
            shining = true;
            shineStart = Time.Game;
            shineDuration = TimeSpan.FromSeconds(shineSeconds);
        }

        public override void Animate()
        {
            if (spinningDown)
            {
                // The rate falls linearly by half a unit per game second and stops at 0, so from
                // 1.25 it reaches 0 after 2.5 seconds.
                Pal = Palette.DefaultPalette;
                animScalar = Math.Max(0, animScalar - (Time.GameElapsed.TotalSeconds / 2));
            }
            else
            {
                // to is the target rate: defaultAnimScalar normally, and 0 while a shine is
                // running.
                double to = defaultAnimScalar;
                if (shining)
                {
                    var palettes = shinePalettes;
                    // Ends the shine after 2.5 seconds, or at once when there are no palettes,
                    // which also keeps the indexing below from running on an empty array.
                    if (Time.Game >= shineStart + shineDuration || palettes == null || palettes.Length == 0)
                    {
                        shining = false;
                        Pal = Palette.DefaultPalette;
                    }
                    else
                    {
                        to = 0;
                        var since = Time.Game - shineStart;

                        // Reduced flashing halves the rate, from one wave a second to one every two seconds.
                        int loop = Core.ReduceFlashing ? 1 : 2;

                        // convert into palette index
                        int index = (Calc.Wave(since.TotalSeconds * loop * Math.PI) * (palettes.Length - 1)).Round();
                        // The clamps keep the rounded index inside the array whatever range
                        // Calc.Wave returns; for example, with 5 palettes a wave value of 0.5
                        // gives (0.5 * 4).Round() = 2.
                        if (index < 0) index = 0;
                        if (index >= palettes.Length) index = palettes.Length - 1;

                        Pal = Palette.GetPalette(palettes[index]);
                    }
                }
                else
                {
                    Pal = Palette.DefaultPalette;
                }

                // Eases animScalar toward the target with Calc.ExpDecay, passing 4 when the target
                // is higher and 3 when it is lower.
                animScalar = Calc.ExpDecay(animScalar, to, to > animScalar ? 4d : 3d, Time.GameElapsed);
            }

            SpeedScalar = new SpeedScalar(1, animScalar);

            base.Animate();
        }

        public override RectangleF GetPhysicsVolume(Entity physicsTarget)
        {
            // A strip 1.5 wide that spans Y - 1.375 to Y - 1 vertically; mirroring moves its left
            // edge from X - 1 to X - 0.5.
            if (Mirror)
                return new RectangleF(X - 0.5d, Y - 1 - 0.375d, 1.5d, 0.375d);
            else
                return new RectangleF(X - 1, Y - 1 - 0.375d, 1.5d, 0.375d);
        }

        protected override BaseAI CreateAI() => null;
        protected override Entity _Clone() => new BigBossBootieKey(ID, data, new Vector2(X, Y));

        public override bool ApplyMovementPhysics => false;
        public override bool WalkOffSideOfWorld => true;
    }

    public class BigBossBootie : Entity, IBoss, IBossParent
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields) => base.GatherFields(fields.Add(typeof(BigBossBootie).GetFields(PubPrivInst)));
        public BigBossBootie(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        { }

        /// <summary>
        /// The key shares this value through GetDeathFadeScalar, and Update also uses it as the 1.5
        /// cell offset that centres the 4 by 4 explosion grid.
        /// </summary>
        public const double DeathFadeScalar = 1.5d;

        public BigBossBootie(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.BigBossBootieSprite), data, pos)
        {
            HasDropShadow = false;
            SpeedScalar = new SpeedScalar(2.5d, 1);
            GravityScalar = 0.85d;
        }

        public override MeleeDamageResult OnTakeMeleeDamage(Entity source) => MeleeDamageResult.Invincible;
        public override SuperDamageResult OnTakeSuperDamage(Entity source) => SuperDamageResult.Invincible;
        public override ProjectileDamageResult OnTakeProjectileDamage(Entity source) => ProjectileDamageResult.Invincible;

        public override void Animate()
        {
            // Only base.Animate sees the neutral (1, 1) scalar; the constructor's (2.5, 1) is put
            // back afterwards for all other code.
            var oldSpeedScalar = SpeedScalar;
            SpeedScalar = new SpeedScalar(1, 1);

            base.Animate();

            SpeedScalar = oldSpeedScalar;
        }

        /// <summary>
        /// Rider hits left; MinionDamaged decrements it, and the boss starts dying when it reaches
        /// 0.
        /// </summary>
        private int hp = 3;

        BootKarakasa karakasa;
        private BigBossBootieKey key;
        private bool spawnedMinions;

        public void ShineKey()
        {
            if (key != null)
                key.Shine();
        }

        /// <summary>
        /// The rider's offset from the boss's Y eases from riderFrom to riderTo over one third of a
        /// second, starting at riderLerpStart; isRiderDown marks the lowered, unstompable phase.
        /// </summary>
        TimeSpan riderLerpStart;
        double riderFrom, riderTo;
        double riderPos;
        const double riderUpY = -4.375d;
        const double riderDownY = -2.75d;
        bool isRiderDown;

        int explosions = 0;
        /// <summary>
        /// Game time since the last death explosion; starting at TimeSpan.MaxValue makes the first
        /// explosion happen on the first dying update.
        /// </summary>
        TimeSpan lastExplosion = TimeSpan.MaxValue;
        LFSR deathLFSR;

        protected override double GetDeathFadeScalar() => DeathFadeScalar;

        /// <summary>
        /// Only the karakasa counts. While hp stays above 0, the rider becomes invulnerable and
        /// unstompable and starts lowering, and TickAI undoes this once the rider is back up. At 0,
        /// the karakasa gets the bounce effects, the key spins down, the boss is marked dying, and
        /// both the boss and the key have DeathAudioPlayed set.
        /// </summary>
        public void MinionDamaged(Entity minion)
        {
            if (minion != karakasa)
                return;

            hp--;

            if (hp > 0)
            {
                karakasa.Invulnerable = true;
                karakasa.MakeStompable(false);

                riderLerpStart = Time.Game;
                riderFrom = riderPos;
                riderTo = riderDownY;
                isRiderDown = true;
            }
            else if (hp == 0)
            {
                StompResult.Bounce.ApplyDefaultEffects(karakasa);
                karakasa.DrawOrder = SpriteDrawOrder.Default;

                key.SpinDown();
                key.DeathAudioPlayed = true;

                Dying = true;
                DeathAudioPlayed = true;

                karakasa.Invulnerable = false;
            }
        }

        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            // A stomp made while riding a Bootie vehicle is deflected, and spin jumps or stomps
            // while the rider is lowered do nothing. Any other stomp is a Hit, and the chosen
            // result's default effects are applied to the boss.
            var res = eventInfo.Vehicle == VehicleType.Bootie ?
                StompResult.Deflect
                : ((eventInfo.JumpStyle == JumpStyle.Spin || isRiderDown) ? StompResult.None : StompResult.Hit);
            return res.ApplyDefaultEffects(this);
        }

        private void SetMinionPositions()
        {
            if (karakasa != null && !Dying)
            {
                // The rider sits riderPos from the boss's Y with a Z 1/32 less than the boss. The
                // key sits 2.5 to the right when mirrored (to the left otherwise) and 2 less in Y.
                // Both are mirrored to match the boss.
                karakasa.Pos3D = new Vector3(Pos3D.X, Pos3D.Y + riderPos, Pos3D.Z - (1 / 32d));
                karakasa.DrawOrder = SpriteDrawOrder.BeforeEntities;

                if (Mirror != karakasa.Mirror)
                    karakasa.Mirror = Mirror;
            }

            if (key != null)
            {
                double keyOffset = Mirror ? 2.5d : -2.5d;
                key.Pos3D = new Vector3(Pos3D.X + keyOffset, Pos3D.Y - 2, Pos3D.Z - (1 / 32d));
                key.DrawOrder = SpriteDrawOrder.BeforeEntities;

                if (Mirror != key.Mirror)
                    key.Mirror = Mirror;
            }
        }

        public override void Update()
        {
            // The minions are created on the first Update. Both get zero gravity because
            // SetMinionPositions places them on each update, and the rider's AI is cleared after
            // Activate.
            if (!spawnedMinions)
            {
                spawnedMinions = true;

                karakasa = new BootKarakasa(Map.MakeEntID(), data, Position)
                {
                    BossParent = this
                };

                karakasa.GravityScalar = 0;
                karakasa.HasDropShadow = false;

                // From and to both start at riderUpY, so the rider begins fully raised.
                riderLerpStart = Time.Game;
                riderFrom = riderUpY;
                riderTo = riderUpY;

                Core.SpawnEntity(karakasa);
                karakasa.Activate();
                karakasa.SetAI(null);

                // spawn key
                key = new BigBossBootieKey(Map.MakeEntID(), data, Position);
                key.GravityScalar = 0;
                key.HasDropShadow = false;

                Core.SpawnEntity(key);
                key.Activate();
            }

            // handle minion
            if (!Dying && !Dead)
            {
                // The fraction is elapsed seconds times 3, clamped to 0..1; for example, 0.1 s
                // after a hit, riderPos is 30% of the way from its old height to -2.75.
                riderPos = Calc.Lerp(riderFrom, riderTo, ((Time.Game - riderLerpStart).TotalSeconds * 3d).Clamp(0d, 1d));
            }

            if (isRiderDown && !Dying)
            {
                // The lowered phase lasts 3 seconds from the start of the lowering lerp. A new
                // lerp then carries the rider back to riderUpY from wherever it is.
                if ((Time.Game - riderLerpStart).TotalSeconds >= 3d)
                {
                    riderLerpStart = Time.Game;
                    riderFrom = riderPos;
                    riderTo = riderUpY;

                    isRiderDown = false;
                }
            }

            // handle death
            if (Dying && !Dead)
            {
                // Spawns one explosion per 1/6 second of game time, only while Alpha is above
                // 0.25; otherwise the elapsed time keeps adding up.
                if (lastExplosion >= TimeSpan.FromSeconds(1 / 6d) && Alpha > 0.25)
                {
                    lastExplosion = TimeSpan.Zero;
                    if (deathLFSR == null)
                        deathLFSR = new LFSR(4, 1);

                    // explode
                    var explStep = deathLFSR.Shift();
                    // The low two bits of the shift result choose the column and the remaining
                    // bits the row. Subtracting 1.5 and scaling by 1.25 spreads columns 0..3 to
                    // offsets from -1.875 to 1.875 around X, and the grid is raised by half the
                    // sprite height.
                    double x = explStep & 0x3;
                    double y = explStep >> 2;
                    double cellSpacing = 1.25d;
                    var pos = new Vector2(X + ((x - DeathFadeScalar) * cellSpacing), Y + ((y - DeathFadeScalar) * cellSpacing) - Sprite.SizeY / 2d);

                    Core.SpawnParticle(AssetType.ParticleExplosion, pos, true, false, 20d, false, false);

                    // Values 0..15 give a pitch of 0.5 to 1.5, so each explosion varies.
                    var pitchOffset = explStep / (double)0xF;
                    Audio.PlaySound(AssetType.SfxExplode, 1, 1 + pitchOffset - 0.5d, false);

                    explosions++;
                    // After the sixteenth explosion the boss switches to its fade and the key is
                    // killed.
                    if (explosions == 0x10)
                    {
                        deathFade = true;
                        key.Die(true);
                    }
                }
                else
                {
                    lastExplosion += Time.GameElapsed;
                }
            }

            // base tick
            base.Update();

            // This runs after base.Update so that the minions use the boss's position from this
            // update.
            if (!Dying && !Dead)
            {
                SetMinionPositions();
            }

            // A karakasa that dies by other means also counts as a hit. Because this check repeats
            // on each update while the karakasa stays dying or dead, hp keeps falling until it
            // reaches 0.
            if (karakasa != null)
            {
                if (karakasa.Dying || karakasa.Dead)
                {
                    if (hp > 0)
                    {
                        MinionDamaged(karakasa);
                    }
                }
            }
        }

        public override void TickAI()
        {
            // When the game sets DoNotTickAI, the boss's AI is skipped entirely, including
            // base.TickAI.
            if (Core.CurrentMode is Game game && game.DoNotTickAI)
                return;

            var boot = AI as AIBigBossBoot;
            if (boot != null && karakasa != null)
            {
                bool wasActive = boot.Active;
                // The boot is active only when the rider is not lowered and is back at riderUpY,
                // to within 0.00001. On the update where it turns active, the rider becomes
                // vulnerable and stompable again and the boot jumps at once.
                boot.Active = !isRiderDown && Math.Abs(riderPos - riderUpY) < 0.00001d;

                if (boot.Active && !wasActive)
                {
                    karakasa.Invulnerable = false;
                    karakasa.MakeStompable(true);
                    boot.JumpNow();
                }
            }

            base.TickAI();
        }

        protected override BaseAI CreateAI() => new AIBigBossBoot(this);
        protected override Entity _Clone() => new BigBossBootie(ID, data, new Vector2(X, Y));

        public override bool ApplyMovementPhysics => false;
        public override int Points => 5000;
        public override bool WalkOffSideOfWorld => false;
    }
}
