/*
 * A coin pickup that never collides or falls, and that draws under blocks unless drawOrder is set.
 * Every non-icon coin shows one shared frame counter that UpdateCoinFrame advances, while icons
 * always show frame 2. Picking a coin up marks it dead and calls PickedUpCoin, which adds to the
 * game state's coin count when a game state exists and plays the coin sound.
 */
using Franca;
using Franca.Audio;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities
{
    public class Coin : PowerUp
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Coin).GetFields(PubPrivInst)));

        public const double CoinVolume = 1.5d;

        /// <summary>
        /// Shared by every coin, so all coins animate in step; it advances only when
        /// UpdateCoinFrame is called.
        /// </summary>
        static AnimState coinState = new AnimState();

        public Coin(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        { }

        public Coin(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.CoinSprite), data, pos)
        {
            CanCollide = false;
            GravityScalar = 0;
            DrawOrder = drawOrder ?? SpriteDrawOrder.UnderBlocks;
        }

        public override void Animate()
        {
            if (IsIcon)
                frame = 2;
            else
                frame = GetCoinFrame();
        }

        /// <summary>
        /// A 16 by 16 pixel box whose horizontal centre is X and whose bottom edge is Y, both
        /// converted from tiles to pixels and floored.
        /// </summary>
        public override Rectangle GetHitbox()
        {
            return new Rectangle(
                (X * Core.TileSize - 8).Floor(),
                (Y * Core.TileSize - 16).Floor(),
                16, 16
            );
        }

        public override bool PickedUp(Player player)
        {
            Dead = true;
            PickedUpCoin();
            return true;
        }

        protected override BaseAI CreateAI() => null;
        public override InventoryItems ItemType => InventoryItems.None;

        protected override Entity _Clone() => new Coin(ID, data, new Vector2(X, Y));

        static ISoundInstance coinSound;
        static TimeSpan lastCoinSoundTime;

        public static void PlayCoinSound()
        {
            // At most one sound starts per Time.Real value, and a previous sound that is still
            // playing is stopped first, so only one coin sound plays at a time.
            if (lastCoinSoundTime < Time.Real)
            {
                lastCoinSoundTime = Time.Real;

                if (coinSound?.State == AudioState.Playing)
                {
                    coinSound.Stop();
                }

                coinSound = Audio.PlaySound(AssetType.SfxCoin, CoinVolume, 1, false);
            }
        }

        public static void PickedUpCoin()
        {
            if (Core.GameState != null)
                Core.GameState.Coins++;

            PlayCoinSound();
        }

        public static void SpawnPickUpParticle(Vector2 pos)
        {
            Core.SpawnParticle(AssetType.ParticleCoinPickup, pos, true, false, 15d, false, false);
        }

        public static void UpdateCoinFrame()
        {
            UpdateCoinFrame(coinState, Time.GameElapsed);
        }

        public static void UpdateCoinFrame(AnimState state, TimeSpan elapsed)
        {
            var sprite = Assets.Get<ISprite>(AssetType.CoinSprite);

            // Advances 8 frames per second of elapsed time.
            state.Frame += elapsed.TotalSeconds * 8;
            sprite.GetIdle(state, false);
        }

        public static double GetCoinFrame() => coinState.Frame;
    }
}
