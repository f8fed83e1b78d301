/*
 * Shows the merchant's stock as a scrolling column of item slots beside the merchant's dialog box,
 * and sells the selected item. Reset rebuilds the list from the merchant items that are currently
 * purchasable, and Move scrolls the selection. Accept deducts the price from the player's coins
 * and adds the item to the inventory. Render draws the slots, item sprites, cursor and prices in
 * separate passes, and needs ShopOwner set first for the portrait.
 */
using System.Collections.Generic;
using Franca;
using Franca.Gui;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Scenes;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class ShopRectMain : WindowRect
    {
        /// <summary>
        /// IconsY is the number of visible rows, and the window height is Ceiling(8 + 1.875) = 10
        /// tiles.
        /// </summary>
        public const int WindowWidth = 5, IconsY = 8;
        
        private ScrollableWindowState scroll;
        public List<ShopItem> Items;
        public Character ShopOwner;  // set by the shop window, used for the merchant's DialogState
        private static ScreenString _screenStr;
        [Localizable(false, "What the cat merchant says when player opens the shop menu")]
        public static string MerchantShopText = "What would you like?";
        /// <summary>
        /// A single ScreenString is shared by all instances and created on first use. Its font is
        /// reset to the main font on every access.
        /// </summary>
        private static ScreenString screenStr
        {
            get
            {
                _screenStr = _screenStr ?? Core.MakeDefaultScreenString(true);
                _screenStr.Font = Core.MainFont;
                return _screenStr;
            }
        }
        
        public ShopRectMain() : base(0, 0, WindowWidth, Calc.Ceiling(IconsY + 1.875))
        {
            Items = new List<ShopItem>();
        }
        /// <summary>
        /// A selection out of range or a missing list yields default(ShopItem), which callers
        /// detect by its null ItemProps.
        /// </summary>
        public ShopItem GetSelectedItem()
        {
            int Index = scroll.Selected;
            if (Items == null || Index < 0 || Index >= Items.Count) return default(ShopItem);
            return Items[Index];
        }
        public override void Reset()
        {
            scroll = default;
            Items.Clear();
            foreach (var item in InventoryItemsExtensions.MerchantShopItems)
            {
                InventoryItemProps itemProps = item.ItemProps;
                // A null IsPurchasable means the item is always offered. Otherwise the check runs
                // at each Reset, so the offered items can differ between visits.
                if (itemProps.IsPurchasable == null || itemProps.IsPurchasable())
                {
                    Items.Add(item);
                }
            }
        }
        /// <summary>
        /// A failed purchase (no inventory, nothing selected, or too few coins) plays the wrong
        /// sound and changes nothing.
        /// </summary>
        public void Accept(GameInput e)
        {
            ShopItem itemToPurchase = TryBuyItem();
            if (itemToPurchase.ItemProps == null)
            {
                Audio.PlaySound(AssetType.SfxWrong);
                return;
            }
            Core.GameState.Coins -= itemToPurchase.Price;
            Core.GameState.Inventory.Add(itemToPurchase.ItemProps.Type);
            Audio.PlaySound(AssetType.SfxCash, 2);
        }
        private ShopItem TryBuyItem()
        {
            if(Core.GameState.Inventory == null) return default(ShopItem);
            ShopItem item = GetSelectedItem();
            if (item.ItemProps == null) return default(ShopItem);
            // Only a price strictly above the player's coins is refused, so 10 coins buys a
            // 10-coin item and leaves 0.
            if (item.Price > Core.GameState.Coins) return default(ShopItem);
            return item;
        }
        public void Move(InputDirection dir, GameInput e)
        {
            // The move sound plays only when MoveCursor returns true.
            if (ScrollableWindow.MoveCursor(ref scroll, Items, IconsY, dir))
            {
                Menu.PlayMoveSound();
            }
        }
        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            WindowGfx.IGfxType gfx = Opaque ? WindowGfx.Opaque : WindowGfx.Trans;
            int iconXBase = x + 8;
            // Rows are 18 pixels apart. The column starts half of (the window's pixel height minus
            // 142) below y, where 142 is 8 rows of 16 plus 14.
            int iconYBase = y + (Rect.Height * Core.TileSize - IconsY * 16 - 14) / 2;
            Color color = pal.ToColor(1);
            ISpriteFrame slot = gfx.Slot;
            // All eight slots are drawn even when fewer items exist, so the column keeps its full
            // shape.
            for (int i = 0; i < IconsY; ++i)
            {
                int iconX = iconXBase;
                int iconY = iconYBase + (i * 18);
                Vector2 pos = new Vector2(iconX, iconY);
                slot.Draw(batch, pos, color);
            }
            for (int i = 0; i < IconsY; ++i)
            {
                if (Items == null || scroll.View + i >= Items.Count) { break; }
                int index = i + scroll.View;
                int iconX = iconXBase;
                int iconY = iconYBase + (i * 18);
                // The item anchor is the slot position plus (8, 16). DrawItem centers the sprite
                // on its x and rests the sprite's bottom on its y.
                Vector2 pos = new Vector2(iconX + 8, iconY + 16);
                DrawItem(batch, Items, index, pos);
                    
            }
            batch.End();
            // The batch is restarted with plain Begin for the cursor. scroll.Relative gives the
            // selected row within the visible page.
            batch.Begin();
            if (scroll.Selected >= 0 && scroll.Selected < Items.Count)
            {
                int relativeIndex = scroll.Relative;
                Texture cursor = Assets.Get<Texture>(AssetType.Cursor);
                int cursorX = iconXBase + 6;
                int cursorY = iconYBase + (relativeIndex * 18) + ((slot.Height - cursor.Height) / 2);
                Menu.DrawCursor(batch, new Vector2(cursorX, cursorY), false, false);
            }
            for (int i = 0; i < IconsY; ++i)
            {
                if (Items == null || scroll.View + i >= Items.Count) { break; }
                
                int index = i + scroll.View;
                int iconX = iconXBase;
                int iconY = iconYBase + (i * 18);
                Vector2 pos = new Vector2(iconX + 8, iconY + 16);
                
                // The price text lands at the slot position plus (24, 1), to the right of the
                // item.
                DrawPrice(Items, index, pos);
            }
            batch.End();
            DialogBox.Render(batch, 24, new DialogState(ShopOwner, new PortraitState(
                Assets.Get<SubTexture>(ShopOwner.Portrait)), true, MerchantShopText, null));
            ScrollableWindow.DrawScrollIndicators(batch, scroll, this, x, y, Items, IconsY);
            batch.BeginPalette();
        }
        public void DrawItem(SpriteBatch batch, List<ShopItem> items, int index, Vector2 pos)
        {
            if (items == null || index < 0 || index >= items.Count) { return; }
            DrawItem(batch, items[index], pos);
        }
        public static void DrawItem(SpriteBatch batch, ShopItem item, Vector2 pos)
        {
            // Items without a price string or properties are skipped. An item whose sprite asset
            // is missing draws nothing.
            if (item.PriceStr == null) return;
            InventoryItemProps itemProps = item.ItemProps;
            if (itemProps == null) return;
            ISprite sprite = Assets.Get<ISprite>(itemProps.Sprite);
            if (sprite != null)
            {
                ISpriteFrame frame = sprite.GetIdle(itemProps.Anim);
                pos += new Vector2(-frame.Width / 2, -frame.Height);
                frame.Draw(batch, pos, Palette.DefaultColor);
            }
        }
        public void DrawPrice(List<ShopItem> items, int index, Vector2 pos)
        {
            if (items == null || index < 0 || index >= items.Count) { return; }
            ShopItem item = items[index];
            ScreenString str = screenStr;
            str.Font = Core.MainFont;
            str.Wrapped = false;
            str.Value = item.PriceStr;
            str.WordWrap();
            str.Draw(pos + new Vector2(16, -15), Core.Colors.TextColor, true, Core.Colors.TextStroke);
        }
    }
}
