/*
 * An explosive barrel enemy that carries a rider. The constructor builds the rider two units
 * higher. Update spawns the rider on first activation, keeps it above the barrel facing the same
 * way, and drops it once it dies or freezes, telling the AI. Stomps, kicks and player sightings go
 * through AIBoomBarrel. Dying spawns an explosion particle and kills any attached rider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class BoomBarrel : Entity, ICarriable, IProjectile
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
            => base.GatherFields(fields.Add(typeof(BoomBarrel).GetFields(PubPrivInst)));

        public static string
            NormalPalette   = "barrel-normal",
            FlashPalette    = "barrel-flash";

        public BoomBarrel(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public BoomBarrel(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.BoomBarrelSprite), data, pos)
        {
            rider = new(ID, data, pos - Vector2.UnitY * 2);
            ApplyPhysics = true;
            animSpeed = 2;
            DeathAudioPlayed = true;
        }

        bool fuseLit = false;
        bool spawned = false;
        FoxlingBarrelRider? rider;
        bool kicked = false;

        public override void Update()
        {
            if (Activated)
            {
                if (rider is not null)
                {
                    // The constructor only creates the rider; it is spawned into the world once,
                    // on the first activated update.
                    if (!spawned)
                    {
                        spawned = true;
                        Core.SpawnEntity(rider);
                    }
                    if(rider.Dying is false && Dying is false && rider.IsFrozen is false)
                    {
                        if (rider.Mirror != Mirror)
                            rider.Flip();
                        // Math.Min keeps the rider at least one unit above the barrel, so it can
                        // hop upward but never sinks into it.
                        rider.Position = new(Position.X, Math.Min(rider.Position.Y, Position.Y - 1));
                    }
                    else
                    {
                        // When the rider or the barrel is dying, or the rider is frozen, the link
                        // is dropped, the AI is told, and the barrel stops animating.
                        rider = null;
                        ((AIBoomBarrel)AI).RiderDead();
                        animSpeed = 0;
                    }
                }
                if (CarriedByEntity is not null)
                {
                    // A carried barrel does not animate.
                    animSpeed = 0;
                }
            }
            base.Update();
        }

        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            ((AIBoomBarrel)AI).Stomped();
            // The first stomp lights the fuse and bounces; later stomps bounce without damage or sound.
            var result = fuseLit ? StompResult.None : StompResult.Bounce;
            fuseLit = true;
            return result;
        }

        protected override BaseAI? CreateAI() => new AIBoomBarrel(this, true, BossFrozenScalar, data);
        protected override Entity _Clone() => new BoomBarrel(ID, data, new(X, Y));

        public override void Die(bool fade)
        {
            ApplyDeathPhysics = false;

            var sprite = Assets.Get<ISprite>(AssetType.ParticleExplosion);
            var par = ParticlePool.Get(sprite, Position + new Vector2(sprite.SizeX / 2, 0.5));
            par.Value.AnimSpeed = 15;
            Core.SpawnParticle(par);

            // The fade argument is ignored; the barrel is marked dead right after the explosion
            // spawns.
            Dead = true;

            if (rider is not null)
                rider.Die();
        }

        public void EjectRider()
        {
            if(rider is not null)
            {
                // The rider is flipped and popped upward, then detached so the barrel no longer
                // moves it or kills it.
                rider.Flip();
                rider.SpeedY = -0.05;
                rider.Jumping = true;
            }
            rider = null;
        }

        #region Throwable
        /// <summary>
        /// The barrel can be picked up only once no rider is attached, or the attached rider is
        /// dead.
        /// </summary>
        public bool IsCarriable => rider is null || rider.Dead;

        public void ReleasedBy(Entity ent)
        {
            // Setting kicked changes IsEnemy and IsProjectile. The AI gets its stomp handling
            // before Kick.
            kicked = true;
            animSpeed = 1;
            ((AIBoomBarrel)AI).Stomped();
            ((AIBoomBarrel)AI).Kick();
            this.ApplyDefaultKickMomentum(ent);
        }

        public void Hit(Entity target)
        {
            // The barrel always dies on a hit; the target dies too unless it is the player.
            Die();
            if(target is not Player)
                target.Die();
        }
        #endregion

        public void SawPlayer()
        {
            // Only a grounded rider hops, so repeated sightings do not stack jumps.
            if(rider is not null && rider.Jumping is false)
            {
                rider.SpeedY = -0.05;
                rider.Jumping = true;
            }
        }

        public override bool ApplyMovementPhysics => true;
        /// <summary>
        /// True until the barrel is kicked, and true again whenever a rider is attached.
        /// </summary>
        public override bool IsEnemy => !kicked || rider is not null;
        public override int Points => 75;

        #region IProjectile
        public bool IsProjectile => kicked || rider is not null;
        public Size SpriteSizePixels => new(16, 11);

        public Size HitboxSizePixels
        {
            get
            {
                var spriteSize = SpriteSizePixels;
                // The hitbox is 4 pixels larger than the sprite in each dimension: 20 by 15.
                return new(spriteSize.Width + 4, spriteSize.Height + 4);
            }
        }

        bool IProjectile.IsProjectilePassable => false;
        #endregion
    }
}
