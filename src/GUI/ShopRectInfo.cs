/*
 * Draws a small shop panel, a tile rectangle built as (5, 0, 6, 3), showing the player's coins and
 * the item currently selected in ShopRectMain. It shows the item's slot, its priced icon and how
 * many of it the player owns. When Core.GameState.Coins changes, the shown count rolls from the
 * old to the new value over coinDelay; Update runs at the start of every Render to advance it.
 * Render expects the caller's batch to be open on entry. It draws the sprites, ends the batch to
 * draw text through ScreenString, then reopens it with BeginPalette.
 */
using System;

using Franca;
using Franca.Gui;
using Franca.Localization;

using RalsaFen.Entities;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
    public class ShopRectInfo : WindowRect {
        
        #region Constructors

        public ShopRectInfo(ShopRectMain main) : base(5, 0, 6, 3) {
            this.main = main;
            animState = new AnimState();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared by every panel and created on first use; its font is set again on each access.
        /// </summary>
        private static ScreenString _screenStr;

        private AnimState animState;

        private ShopRectMain main;

        /// <summary>
        /// Length of one count roll, from the start value to the target.
        /// </summary>
        private static TimeSpan coinDelay = TimeSpan.FromSeconds(0.67);
        /// <summary>
        /// fromCoins and toCoins are the ends of the current roll, curCoins is the value shown, and
        /// coinsElapsed is the time spent in the roll.
        /// </summary>
        private int fromCoins;
        private int toCoins;
        private int curCoins;
        private TimeSpan coinsElapsed;
        #endregion

        #region Properties

        private static ScreenString screenStr {
            get {
                _screenStr = _screenStr ?? Core.MakeDefaultScreenString();
                _screenStr.Font = Core.MainFont;
                return _screenStr;
            }
        }
        #endregion

        #region Methods

        public override void Reset() {
            base.Reset();
            // Reset snaps all three counters to the current coins, so opening the panel starts
            // with no roll.
            fromCoins = Core.GameState.Coins;
            toCoins   = fromCoins;
            curCoins  = toCoins;
        }

        private void Update() {
            // A new target restarts the roll from the value on screen. For example, if a roll from
            // 100 to 150 shows 125 when coins become 200, it continues from 125 to 200.
            if (toCoins != Core.GameState.Coins) {
                coinsElapsed = TimeSpan.Zero;
                toCoins = Core.GameState.Coins;
                fromCoins = curCoins;
            }

            if (toCoins != fromCoins) {
                coinsElapsed += Time.RealElapsed;
                // Alpha is the fraction of coinDelay that has passed. The lerp result is floored,
                // so the shown count is always a whole number between the two ends.
                double a = Calc.Alpha(coinsElapsed, coinDelay, true);
                curCoins = Calc.Floor(Calc.Lerp(fromCoins, toCoins, a));
                // Once the roll is complete, the count snaps to the exact coin total and the roll
                // state clears.
                if (a >= 1) {
                    curCoins = Core.GameState.Coins;
                    fromCoins = curCoins;
                    toCoins = curCoins;
                    coinsElapsed = TimeSpan.Zero;
                }
            }
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal) {

            Update();
            base.Render(batch, x, y, pal);

            Coin.UpdateCoinFrame(animState, Time.RealElapsed);

            var spr = Assets.Get<ISprite>(AssetType.CoinSprite);            

            // The coin icon sits at x + 8, y + 6. The item slot is placed 16 + 2 pixels below it.
            spr.GetIdle(animState).Draw(
                batch, 
                new Vector2(x + 8, y + 6),
                Palette.DefaultColor);

            WindowGfx.IGfxType gfx = Opaque ? WindowGfx.Opaque : WindowGfx.Trans;

            var pos = new Vector2(x + 8, y + 6 + 16 + 2);
            gfx.Slot.Draw(batch, pos, pal.ToColor(1));

            var item = main.GetSelectedItem();
            // With no item properties, this returns while the caller's batch is still open, so the
            // batch state matches the normal exit and no text is drawn.
            if (item.ItemProps == null) return;

            // The item is drawn anchored at the bottom centre of the slot, and only when it has a
            // price string.
            if (item.PriceStr != null) {
                ShopRectMain.DrawItem(
                    batch, 
                    item, 
                    pos + new Vector2(gfx.Slot.Width/2, gfx.Slot.Height));
            }

            // The batch is ended here because ScreenString.Draw takes no batch; it is reopened by
            // the last line.
            batch.End();

            var str = screenStr;
            str.Font = Core.MainFont;
            // Shows "???" when there is no game state.
            str.Value = Core.GameState == null ? "???" : 
                curCoins.ToStringCached();
            str.Wrapped = false;
            str.WordWrap();
            str.Draw(
                new Vector2(x + 29, y + 7),
                Core.Colors.TextColor, 
                stroke: (HdrColor) Core.Colors.TextStroke
            );

            string itemAmountStr;
            // Shows "x?" without game state or inventory; otherwise shows the owned quantity
            // formatted as x{0}.
            if (Core.GameState == null || Core.GameState.Inventory == null) {
                itemAmountStr = "x?";
            } else {
                itemAmountStr = Core.GameState.Inventory
                    .GetQuantity(item.ItemProps.Type).ToStringCached("x{0}");
            }

            str.Font = Core.MainFont;
            str.Value = itemAmountStr;
            str.Wrapped = false;
            str.WordWrap();
            // The quantity line sits one row below the coin count, at y + 8 + 17.
            str.Draw(
                new Vector2(x + 29, y + 8 + 17),
                Core.Colors.TextColor, 
                stroke: (HdrColor) Core.Colors.TextStroke
            );

            SpriteBatchExtensions.BeginPalette(batch);
        }

        #endregion
    }
}
