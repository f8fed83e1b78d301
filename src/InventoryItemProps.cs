/*
 * Builds a static registry on the first Init call that maps each inventory item to its sprite, a
 * use callback and an optional purchase check. It also builds a shop list for each player that
 * reuses those same props with prices. Most use callbacks are the PickedUp method of one power-up
 * entity created in Init and shared by every later use. MerchantShopItems picks Kiri's list for
 * Kiri and Yuzu's list otherwise. Items and ShopItemsByPlayer stay null until Init runs.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Entities;

namespace RalsaFen
{
    /// <summary>
    /// Pairs an item's props with a price and formats the price once, with invariant culture, at
    /// construction.
    /// </summary>
    public struct ShopItem
    {
        public readonly InventoryItemProps ItemProps;
        public readonly int Price;
        public readonly string PriceStr;

        public ShopItem(InventoryItemProps itemProps, int price)
        {
            ItemProps = itemProps;
            Price = price;
            PriceStr = Price.ToStringInvariant();
        }
    }

    public class InventoryItemProps
    {
        public const float DefaultFPS = 10f;

        public InventoryItems Type;
        public AssetType Sprite;
        public System.Func<Player, bool> OnUse;
        public Sprites.AnimState Anim;
        public float AnimFps;
        /// <summary>
        /// Null when the item has no purchase condition. The conditions that are set come from
        /// MakeIsPurchasableWorld in Init.
        /// </summary>
        public Func<bool> IsPurchasable;

        public InventoryItemProps(AssetType sprite,
                                  Func<Player, bool> onUse,
                                  float animFps = DefaultFPS,
                                  Func<bool> isPurchasable = null)
        {
            Sprite = sprite;
            OnUse = onUse;
            Anim = new Sprites.AnimState();
            AnimFps = animFps;
            IsPurchasable = isPurchasable;
        }

        public void Update()
        {
            UpdateAnimState(Anim, AnimFps);
        }

        /// <summary>
        /// Advances the frame by real elapsed seconds times fps, so at the default 10 fps a 0.05
        /// second step adds half a frame. The frame is not wrapped here.
        /// </summary>
        public static void UpdateAnimState(Sprites.AnimState animState,
                                           float fps)
        {
            animState.Frame += Time.RealElapsed.TotalSeconds * fps;
        }
    }

    public static class InventoryItemsExtensions
    {
        public static Dictionary<InventoryItems, InventoryItemProps> Items;
        public static Dictionary<PlayerType, List<ShopItem>> ShopItemsByPlayer;
        public static List<ShopItem> MerchantShopItems
        {
            get
            {
                // Without a game state the Yuzu list is returned, and every player other than Kiri
                // also gets that list.
                if (Core.GameState == null) return ShopItemsByPlayer[PlayerType.Yuzu];
                return Core.GameState.ActivePlayer == PlayerType.Kiri
                    ? ShopItemsByPlayer[PlayerType.Kiri]
                    : ShopItemsByPlayer[PlayerType.Yuzu];
            }
        }

        /// <summary>
        /// The returned callback reports false when the player is already super while in overworld
        /// mode. Otherwise it defers to the one PowerUpSuper instance created here.
        /// </summary>
        static Func<Player, bool> CreateUseSuperPowerUp()
        {
            PowerUpSuper superPowerUp = new PowerUpSuper(0, JVal.Null, Vector2.Zero);
            return (player) =>
            {
                if (player.IsSuper && Core.CurrentMode is OverworldMode)
                {
                    return false;
                }
                return superPowerUp.PickedUp(player);
            };
        }

        /// <summary>
        /// The callback returns false when the player already rides a Bootie. Otherwise it leaves
        /// the current vehicle, enters the single Bootie created here (shared by every use) and
        /// plays the power-up sound.
        /// </summary>
        static Func<Player, bool> CreateUseBootiePowerUp()
        {
            Bootie bootie = new Bootie(0, JVal.Null, Vector2.Zero) { Persists = true };
            return (player) =>
            {
                if (player.VehicleType == VehicleType.Bootie)
                {
                    return false;
                }

                player.ExitVehicle(false);
                player.EnterVehicle(bootie);
                Audio.PlaySound(AssetType.SfxPowerUp, 2.0, 1.0, false);
                return true;
            };
        }

        /// <summary>
        /// Works like the Bootie callback, but for the Cloud vehicle and its own shared Cloud
        /// instance.
        /// </summary>
        static Func<Player, bool> CreateUseCloudPowerUp()
        {
            Cloud cloud = new Cloud(0, JVal.Null, Vector2.Zero) { Persists = true };
            return (player) =>
            {
                if (player.VehicleType == VehicleType.Cloud)
                {
                    return false;
                }

                player.ExitVehicle(false);
                player.EnterVehicle(cloud);
                Audio.PlaySound(AssetType.SfxPowerUp, 2.0, 1.0, false);
                return true;
            };
        }

        /// <summary>
        /// Makes an item purchasable once the active player's OverworldStates.HasWorld accepts the
        /// given world index, and never while no game state exists.
        /// </summary>
        static Func<bool> MakeIsPurchasableWorld(int worldIndex)
        {
            return () =>
            {
                if (Core.GameState == null) return false;
                return Core.GameState.OverworldStates.HasWorld(worldIndex);
            };
        }

        public static void Init()
        {
            // Repeated calls return early, so the shared entities and lists are built only once.
            if (Items != null) return;

            Items = new Dictionary<InventoryItems, InventoryItemProps>()
            {
                { InventoryItems.AirPowerUp,
                    new InventoryItemProps(AssetType.AirPowerUpSprite,
                        new PowerUpAir(0, JVal.Null, Vector2.Zero).PickedUp,
                        isPurchasable: MakeIsPurchasableWorld(5)) },
                { InventoryItems.ArmorPowerUp,
                    new InventoryItemProps(AssetType.ItemIconArmor,
                        new PowerUpArmor(0, JVal.Null, Vector2.Zero).PickedUp) },
                { InventoryItems.EarthPowerUp,
                    new InventoryItemProps(AssetType.EarthPowerUpSprite,
                        new PowerUpEarth(0, JVal.Null, Vector2.Zero).PickedUp,
                        isPurchasable: MakeIsPurchasableWorld(2)) },
                { InventoryItems.FirePowerUp,
                    new InventoryItemProps(AssetType.FirePowerUpSprite,
                        new PowerUpFire(0, JVal.Null, Vector2.Zero).PickedUp,
                        isPurchasable: MakeIsPurchasableWorld(6)) },
                { InventoryItems.IcePowerUp,
                    new InventoryItemProps(AssetType.IcePowerUpSprite,
                        new PowerUpIce(0, JVal.Null, Vector2.Zero).PickedUp,
                        isPurchasable: MakeIsPurchasableWorld(4)) },
                { InventoryItems.PeltenoPowerUp,
                    new InventoryItemProps(AssetType.PeltenoPowerUpSprite,
                        new PowerUpPelteno(0, JVal.Null, Vector2.Zero).PickedUp) },
                { InventoryItems.SuperPowerUp,
                    new InventoryItemProps(AssetType.SuperPowerUpSprite,
                        CreateUseSuperPowerUp()) },
                { InventoryItems.WaterPowerUp,
                    new InventoryItemProps(AssetType.WaterPowerUpSprite,
                        new PowerUpWater(0, JVal.Null, Vector2.Zero).PickedUp,
                        isPurchasable: MakeIsPurchasableWorld(3)) },
                { InventoryItems.BootPowerUp,
                    new InventoryItemProps(AssetType.BootieSprite,
                        CreateUseBootiePowerUp()) },
                { InventoryItems.CloudPowerUp,
                    new InventoryItemProps(AssetType.ItemIconCloud,
                        CreateUseCloudPowerUp()) },
                { InventoryItems.OnigiriPowerUp,
                    new InventoryItemProps(AssetType.OnigiriPowerUpSprite,
                        new PowerUpOnigiri(0, JVal.Null, Vector2.Zero).PickedUp) },
                { InventoryItems.StealthPowerUp,
                    new InventoryItemProps(AssetType.StealthPowerUpSprite,
                        new PowerUpStealth(0, JVal.Null, Vector2.Zero).PickedUp) },
                { InventoryItems.TaiyakiPowerUp,
                    new InventoryItemProps(AssetType.ItemIconTaiyaki,
                        new PowerUpTaiyaki(0, JVal.Null, Vector2.Zero).PickedUp) },
                { InventoryItems.SnorkelPowerUp,
                    new InventoryItemProps(AssetType.SnorkelPowerUpSprite,
                        new PowerUpSnorkel(0, JVal.Null, Vector2.Zero).PickedUp) },
                { InventoryItems.ScarfPowerUp,
                    new InventoryItemProps(AssetType.ScarfPowerUpSprite,
                        new PowerUpScarf(0, JVal.Null, Vector2.Zero).PickedUp) },
            };
            // Each props object learns its own key, so code holding only the props can tell which
            // item it is.
            foreach (var kvp in Items)
            {
                kvp.Value.Type = kvp.Key;
            }

            // Both lists reference the same props objects as Items, and Boot and Cloud appear in
            // each list at the same prices.
            ShopItemsByPlayer = new Dictionary<PlayerType, List<ShopItem>>();
            ShopItemsByPlayer[PlayerType.Yuzu] = new List<ShopItem>()
            {
                // Pelteno
                new ShopItem(Items[InventoryItems.PeltenoPowerUp], 25),
                // Elemental tier 1
                new ShopItem(Items[InventoryItems.EarthPowerUp], 100),
                new ShopItem(Items[InventoryItems.WaterPowerUp], 100),
                new ShopItem(Items[InventoryItems.IcePowerUp], 100),
                new ShopItem(Items[InventoryItems.AirPowerUp], 100),
                new ShopItem(Items[InventoryItems.FirePowerUp], 100),
                // Super
                new ShopItem(Items[InventoryItems.SuperPowerUp], 150),
                // Armor
                new ShopItem(Items[InventoryItems.ArmorPowerUp], 250),
                // Vehicles
                new ShopItem(Items[InventoryItems.BootPowerUp], 500),
                new ShopItem(Items[InventoryItems.CloudPowerUp], 999),
            };

            ShopItemsByPlayer[PlayerType.Kiri] = new List<ShopItem>()
            {
                // Power Ups
                new ShopItem(Items[InventoryItems.OnigiriPowerUp], 50),
                new ShopItem(Items[InventoryItems.SnorkelPowerUp], 200),
                new ShopItem(Items[InventoryItems.TaiyakiPowerUp], 250),
                new ShopItem(Items[InventoryItems.StealthPowerUp], 350),
                // Vehicles
                new ShopItem(Items[InventoryItems.BootPowerUp], 500),
                new ShopItem(Items[InventoryItems.CloudPowerUp], 999),
            };
        }

        /// <summary>
        /// Returns null for an item Init did not register. Init must have run first, because Items
        /// is null until then.
        /// </summary>
        public static InventoryItemProps GetProps(this InventoryItems item)
        {
            if (!Items.TryGetValue(item, out var value))
            {
                return null;
            }
            return value;
        }
    }
}
