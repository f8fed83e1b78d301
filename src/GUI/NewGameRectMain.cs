/*
 * Builds the new-game menu under its header: three buttons (OK, Randomize, Cancel) and six option
 * rows that pick the postcard's stripe, paper and stamp colors and its stamp border and icon.
 * Whenever a color changes, UpdatePalette turns the chosen indices into a registered palette. Each
 * frame, Render copies the indices and that palette into a preview GameState to draw the save
 * card. EnterMode randomizes every choice, and Reset puts the cursor on OK and creates the preview
 * state; Render dereferences that state, so Reset must run before the first Render.
 */
using System;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Scenes;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class NewGameRectMain : WindowRect
    {
        [Localizable(false, "Accept postcard style in new game menu and create new game")]
        #pragma warning disable 414
        public static string AcceptText = "OK";

        [Localizable(false, "Randomize postcard colors and style in new game menu")]
        public static string RandomizeText = "Randomize";

        [Localizable(false, "Back out of new game menu, back to titlescreen main menu")]
        public static string CancelText = "Cancel";

        [Localizable(false, "Text for selecting first color for diagonal stripes in alternating color along postcard edge")]
        public static string StripeAColorText = "Stripe A";

        [Localizable(false, "Text for selecting second color for diagonal stripes in alternating color along postcard edge")]
        public static string StripeBColorText = "Stripe B";

        [Localizable(false, "Text for selecting paper color for postcard")]
        public static string PaperColorText = "Paper";

        [Localizable(false, "Text for selecting stamp color for postcard")]
        public static string StampColorText = "Stamp color";

        [Localizable(false, "Text for selecting stamp border image for postcard")]
        public static string StampBorderText = "Stamp border";

        [Localizable(false, "Text for selecting stamp icon image for postcard")]
        public static string StampIconText = "Stamp icon";
        #pragma warning restore 414
        
        /// <summary>
        /// Declaration order matters. Move steps between StampBorder and StripeB with cursor - 1
        /// and cursor + 1, so the six option values must stay in the same top-to-bottom order in
        /// which Render draws them.
        /// </summary>
        private enum CursorPos { Accept, Randomize, Cancel, StampIcon, StampBorder, StampColor, StripeA, StripeB, Paper }

        /// <summary>
        /// Size in tiles. The constructor places the window at the header's left edge, directly
        /// below the header.
        /// </summary>
        public const int WindowWidth = 26, WindowHeight = 14;
        /// <summary>
        /// Number of choices for both the stamp border and the stamp icon, so those indices run
        /// from 0 to 15.
        /// </summary>
        private const int emoteCount = 16;
        private CursorPos cursor;
        private Palette postcardPalette;
        private RNG random;
        /// <summary>
        /// Preview state used only to draw the card. Reset rebuilds it, and Render overwrites its
        /// stamp and palette fields every frame.
        /// </summary>
        private GameState gameState;
        public GuiCloseDelegate Close;
        /// <summary>
        /// The stripe, paper and stamp color indices point into the matching GameState postcard
        /// color lists. The border and icon indices run from 0 to emoteCount - 1.
        /// </summary>
        private int stripeAIndex, stripeBIndex, paperIndex, stampColorIndex, stampBorderIndex, stampIconIndex;
        
        public NewGameRectMain(NewGameRectHeader header, GuiCloseDelegate close)
            : base(header.Rect.Left, header.Rect.Bottom, WindowWidth, WindowHeight)
        {
            random = new RNG();
            Close = close;
        }
        /// <summary>
        /// Picks every option at random. Stripe B is rerolled until it differs from stripe A, but
        /// only while the stripe list has more than one entry; with a single color both stay 0 and
        /// the loop stops after one pass. Manual stepping in ChangeOption does not keep the two
        /// stripes apart.
        /// </summary>
        private void RandomizePostcardPalette()
        {
            stripeAIndex = random.Next(GameState.PostcardStripeColors.Count);
            do
            {
                stripeBIndex = random.Next(GameState.PostcardStripeColors.Count);
            } while (stripeBIndex == stripeAIndex && GameState.PostcardStripeColors.Count > 1);
            paperIndex = random.Next(GameState.PostcardPaperColors.Count);
            stampColorIndex = random.Next(GameState.PostcardStampColors.Count);
            stampBorderIndex = random.Next(emoteCount);
            stampIconIndex = random.Next(emoteCount);
            // Border and icon need no palette entry, but the four color picks do, so the palette
            // is rebuilt after all indices are set.
            UpdatePalette();
        }
        /// <summary>
        /// Maps the chosen indices to colors and registers a new six-color palette, replacing
        /// postcardPalette. Palette entries 0 and 60 fill the first two slots, and the user colors
        /// follow in the order stripe A, stripe B, paper, stamp.
        /// </summary>
        private void UpdatePalette()
        {
            Color transparent = Palette.GetColor(0);
            Color black = Palette.GetColor(60);
            Color stripeA = Palette.GetColor(GameState.PostcardStripeColors[stripeAIndex]);
            Color stripeB = Palette.GetColor(GameState.PostcardStripeColors[stripeBIndex]);
            Color paper = Palette.GetColor(GameState.PostcardPaperColors[paperIndex]);
            Color stamp = Palette.GetColor(GameState.PostcardStampColors[stampColorIndex]);
            postcardPalette = Palette.RegisterPalette(
                new Palette.PaletteColors(transparent, black, stripeA, stripeB, paper, stamp),
                -1,
                null);
        }
        /// <summary>
        /// NewGameWindow calls this when the menu is entered, so each visit starts from a freshly
        /// randomized postcard.
        /// </summary>
        public void EnterMode()
        {
            RandomizePostcardPalette();
        }
        public override void Reset()
        {
            cursor = CursorPos.Accept;
            
            // The palette passed here can go stale, but Render reassigns gameState.PostcardPalette
            // every frame, so the preview follows the latest choice. The date is set to the
            // current UTC time.
            gameState = new GameState(postcardPalette);
            gameState.Date = UtcDate.Now;
        }
        /// <summary>
        /// Confirm acts on the cursor. OK starts the game, Randomize rerolls everything and Cancel
        /// forwards to Close. On any option row it steps that option forward by one, the same as
        /// pressing Right.
        /// </summary>
        public void Accept(GameInput e)
        {
            switch (cursor)
            {
                case CursorPos.Accept:
                    // The game starts only when the current mode is the title screen, but the
                    // accept sound plays either way. ArcadeRevive and InLevelInventory are read
                    // from the global Core.GameState, not from the local preview state.
                    if (Core.CurrentMode is Titlescreen titlescreen)
                    {
                        titlescreen.StartNewGame(postcardPalette, stampBorderIndex, stampIconIndex, 
                            Core.GameState.ArcadeRevive, Core.GameState.InLevelInventory);
                    }
                    Menu.PlayAcceptSound();
                    break;
                case CursorPos.Randomize:
                    RandomizePostcardPalette();
                    Menu.PlayAcceptSound();
                    break;
                // Cancel plays no sound here and does nothing when no close handler was given.
                case CursorPos.Cancel:
                    if (Close != null)
                    {
                        Close(e);
                    }
                    break;
                case CursorPos.StampIcon:
                case CursorPos.StampBorder:
                case CursorPos.StampColor:
                case CursorPos.StripeA:
                case CursorPos.StripeB:
                case CursorPos.Paper:
                    ChangeOption(1);
                    break;
            }
        }
        /// <summary>
        /// Adds inc to the option under the cursor and reduces it with Calc.Mod against that
        /// option's count; for example, stripe A at index 2 with inc -1 becomes 1. Only the color
        /// options rebuild the palette, because Render reads the border and icon straight from
        /// their indices. With the cursor on one of the three buttons, nothing changes and no sound
        /// plays.
        /// </summary>
        public void ChangeOption(int inc)
        {
            switch (cursor)
            {
                case CursorPos.StampIcon:
                    stampIconIndex = Calc.Mod(stampIconIndex + inc, emoteCount);
                    Menu.PlayMoveSound();
                    break;
                case CursorPos.StampBorder:
                    stampBorderIndex = Calc.Mod(stampBorderIndex + inc, emoteCount);
                    Menu.PlayMoveSound();
                    break;
                case CursorPos.StampColor:
                    stampColorIndex = Calc.Mod(stampColorIndex + inc, GameState.PostcardStampColors.Count);
                    UpdatePalette();
                    Menu.PlayMoveSound();
                    break;
                case CursorPos.StripeA:
                    stripeAIndex = Calc.Mod(stripeAIndex + inc, GameState.PostcardStripeColors.Count);
                    UpdatePalette();
                    Menu.PlayMoveSound();
                    break;
                case CursorPos.StripeB:
                    stripeBIndex = Calc.Mod(stripeBIndex + inc, GameState.PostcardStripeColors.Count);
                    UpdatePalette();
                    Menu.PlayMoveSound();
                    break;
                case CursorPos.Paper:
                    paperIndex = Calc.Mod(paperIndex + inc, GameState.PostcardPaperColors.Count);
                    UpdatePalette();
                    Menu.PlayMoveSound();
                    break;
            }
        }
        /// <summary>
        /// Left and Right cycle through OK, Randomize and Cancel with wraparound (Right from Cancel
        /// gives OK), or change the value on an option row. Up and Down walk a single column in
        /// which the button row sits above StampIcon and below Paper. So Up from any button jumps
        /// to Paper, and Down from Paper returns to OK rather than to the button it came from.
        /// </summary>
        public void Move(InputDirection dir, GameInput e)
        {
            if (dir == InputDirection.None)
            {
                return;
            }
            if (dir == InputDirection.Left || dir == InputDirection.Right)
            {
                switch (cursor)
                {
                    case CursorPos.Accept:
                        cursor = dir == InputDirection.Left ? CursorPos.Cancel : CursorPos.Randomize;
                        break;
                    case CursorPos.Randomize:
                        cursor = dir == InputDirection.Left ? CursorPos.Accept : CursorPos.Cancel;
                        break;
                    case CursorPos.Cancel:
                        cursor = dir == InputDirection.Left ? CursorPos.Randomize : CursorPos.Accept;
                        break;
                    case CursorPos.StampIcon:
                    case CursorPos.StampBorder:
                    case CursorPos.StampColor:
                    case CursorPos.StripeA:
                    case CursorPos.StripeB:
                    case CursorPos.Paper:
                        // Returns early because ChangeOption already plays the move sound; falling
                        // through to the end would play it a second time.
                        ChangeOption(dir == InputDirection.Right ? 1 : -1);
                        return;
                }
            }
            else if (dir == InputDirection.Up || dir == InputDirection.Down)
            {
                switch (cursor)
                {
                    case CursorPos.Accept:
                    case CursorPos.Randomize:
                    case CursorPos.Cancel:
                        cursor = dir == InputDirection.Up ? CursorPos.Paper : CursorPos.StampIcon;
                        break;
                    case CursorPos.StampIcon:
                        cursor = dir == InputDirection.Up ? CursorPos.Accept : CursorPos.StampBorder;
                        break;
                    case CursorPos.StampBorder:
                    case CursorPos.StampColor:
                    case CursorPos.StripeA:
                    case CursorPos.StripeB:
                        // Relies on the enum order. For example, StampColor with Up becomes
                        // StampBorder, and StripeB with Down becomes Paper.
                        cursor = dir == InputDirection.Up ? cursor - 1 : cursor + 1;
                        break;
                    case CursorPos.Paper:
                        cursor = dir == InputDirection.Up ? CursorPos.StripeB : CursorPos.Accept;
                        break;
                }
            }
            Menu.PlayMoveSound();
        }
        /// <summary>
        /// Draws an option row with a color swatch at its right end: an 18x11 rectangle in the
        /// outline color, with the choice filled one pixel inside it. The 1-based position text,
        /// such as "3/8", is right-aligned 6 pixels left of the swatch. Returns the row's left edge
        /// and y, which Render uses to place the cursor.
        /// </summary>
        private Point RenderColorOption(SpriteBatch batch, string text, int optionLeft, int optionRight, int optY,
            Color outlineColor, Color color, int index, int count)
        {
            // The swatch rectangles get their own Begin/End pair, separate from the text drawing
            // that follows.
            batch.Begin();
            const int swatchSize = 18;
            RectangleF swatch = new RectangleF(optionRight - swatchSize, optY + 1, swatchSize, 11);
            batch.DrawRectangle(swatch, outlineColor);
            batch.DrawRectangle(swatch.Deflate(1), color);
            batch.End();
            
            string countStr = StringCache.Format("{0}/{1}", 
                StringCache.ToStringCached(index + 1),
                StringCache.ToStringCached(count));
            int countLeft = Calc.Floor(swatch.Left - 6 - MainFont.Measure(countStr).Width);
            MainFont.Draw(text, new Vector2(optionLeft, optY - 1), 
                Core.Colors.TextColor, Core.Colors.TextStroke);
            MainFont.Draw(countStr, new Vector2(countLeft, optY - 1), 
                Core.Colors.TextColor, Core.Colors.TextStroke);
            return new Point(optionLeft, optY);
        }
        /// <summary>
        /// Same layout as RenderColorOption but without a swatch, so the count text is
        /// right-aligned to optionRight itself.
        /// </summary>
        private Point RenderTextOption(SpriteBatch batch, string text, int optionLeft, int optionRight, int optY
            , int index, int count)
        {
            string countStr = StringCache.Format("{0}/{1}", 
                StringCache.ToStringCached(index + 1),
                StringCache.ToStringCached(count));
            int countLeft = Calc.Floor(optionRight - MainFont.Measure(countStr).Width);
            MainFont.Draw(text, new Vector2(optionLeft, optY - 1), 
                Core.Colors.TextColor, Core.Colors.TextStroke);
            MainFont.Draw(countStr, new Vector2(countLeft, optY - 1), 
                Core.Colors.TextColor, Core.Colors.TextStroke);
            return new Point(optionLeft, optY);
        }
        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            // After the base window is drawn, the batch is ended here. Everything below uses its
            // own batch calls, and the batch is reopened with BeginPalette at the end.
            base.Render(batch, x, y, pal);
            
            Color outlineColor = Core.Colors.TextStroke;
            // The swatch fills come from this palette's slots C2 to C5 rather than from the index
            // lists, so they match the palette handed to the preview card.
            Palette.TryGetPaletteColors(postcardPalette, out var palColors);

            batch.End();
            ISpriteFrame saveCard = ContinueWindow.SaveCardSprite;
            // Centers the save card horizontally in the window and sets its bottom edge 16 pixels
            // above the window's bottom edge.
            int saveCardX = (((Rect.Width * Core.TileSize) - saveCard.Width) / 2);
            Vector2 saveCardPos = new Vector2(x + saveCardX, y + Rect.Height * Core.TileSize - 16 - saveCard.Height);
            // Copies the current selection into the preview state every frame, so option changes
            // reach the card without another Reset.
            gameState.Stamp = stampBorderIndex;
            gameState.StampIcon = stampIconIndex;
            gameState.PostcardPalette = postcardPalette;
            ContinueWindow.DrawSaveCard(batch, saveCardPos, gameState, true);

            // Rows are 16 pixels apart. The buttons are at y+16, then stamp icon at y+32, border
            // at y+48, stamp color at y+64, stripe A at y+80, stripe B at y+96 and paper at y+112.
            // Text is drawn one pixel above its row's y.
            const int Pad = 16;
            int optY = y + Pad;
            int optionLeft = Calc.Floor(x + 64);
            MainFont.Draw(AcceptText, new Vector2(optionLeft, y + Pad - 1), Core.Colors.TextColor, Core.Colors.TextStroke);
            
            // OK is left-aligned 64 pixels from the window's left edge, Randomize is centered, and
            // Cancel is right-aligned 64 pixels from the right edge. These left positions are
            // reused to place the cursor.
            int randomizeLeft = Calc.Floor(x + (Rect.Width * Core.TileSize - MainFont.Measure(RandomizeText).Width) / 2);
            MainFont.Draw(RandomizeText, new Vector2(randomizeLeft, y + Pad - 1), Core.Colors.TextColor, Core.Colors.TextStroke);

            int cancelLeft = Calc.Floor(
                Calc.Floor(x + Rect.Width * Core.TileSize - 64) - MainFont.Measure(CancelText).Width);
            MainFont.Draw(CancelText, new Vector2(cancelLeft, y + Pad - 1), Core.Colors.TextColor, Core.Colors.TextStroke);

            int optionCenter = Calc.Floor(x + Rect.Width * Core.TileSize / 2);
            // The option column spans seven tiles on each side of the window's center.
            int optionLeft1 = optionCenter - (7 * Core.TileSize);
            int optionRight1 = optionCenter + (7 * Core.TileSize);
            
            int adjacentOptY = optY + Pad;
            Point stampIconOptionPos = RenderTextOption(batch, StampIconText, optionLeft1, optionRight1, adjacentOptY
                , stampIconIndex, emoteCount);
            adjacentOptY += Pad;
            Point stampBorderOptionPos = RenderTextOption(batch, StampBorderText, optionLeft1, optionRight1, adjacentOptY
                , stampBorderIndex, emoteCount);
            adjacentOptY += Pad;
            Point stampColorOptionPos = RenderColorOption(batch, StampColorText, optionLeft1, optionRight1, adjacentOptY, 
                outlineColor, palColors.C5, stampColorIndex, GameState.PostcardStampColors.Count);
            adjacentOptY += Pad;
            Point stripeAOptionPos = RenderColorOption(batch, StripeAColorText, optionLeft1, optionRight1, adjacentOptY, 
                outlineColor, palColors.C2, stripeAIndex, GameState.PostcardStripeColors.Count);
            adjacentOptY += Pad;
            Point stripeBOptionPos = RenderColorOption(batch, StripeBColorText, optionLeft1, optionRight1, adjacentOptY, 
                outlineColor, palColors.C3, stripeBIndex, GameState.PostcardStripeColors.Count);
            adjacentOptY += Pad;
            Point paperOptionPos = RenderColorOption(batch, PaperColorText, optionLeft1, optionRight1, adjacentOptY, 
                outlineColor, palColors.C4, paperIndex, GameState.PostcardPaperColors.Count);
            
            // These defaults are overwritten by whichever case of the switch matches.
            int cursorX = optionLeft;
            int cursorY = y + Pad;
            switch (cursor)
            {
                case CursorPos.Accept:
                    cursorX = optionLeft;
                    cursorY = optY;
                    break;
                case CursorPos.Randomize:
                    cursorX = randomizeLeft;
                    cursorY = optY;
                    break;
                case CursorPos.Cancel:
                    cursorX = cancelLeft;
                    cursorY = optY;
                    break;
                case CursorPos.StampIcon:
                    cursorX = stampIconOptionPos.X;
                    cursorY = stampIconOptionPos.Y;
                    break;
                case CursorPos.StampBorder:
                    cursorX = stampBorderOptionPos.X;
                    cursorY = stampBorderOptionPos.Y;
                    break;
                case CursorPos.StampColor:
                    cursorX = stampColorOptionPos.X;
                    cursorY = stampColorOptionPos.Y;
                    break;
                case CursorPos.StripeA:
                    cursorX = stripeAOptionPos.X;
                    cursorY = stripeAOptionPos.Y;
                    break;
                case CursorPos.StripeB:
                    cursorX = stripeBOptionPos.X;
                    cursorY = stripeBOptionPos.Y;
                    break;
                case CursorPos.Paper:
                    cursorX = paperOptionPos.X;
                    cursorY = paperOptionPos.Y;
                    break;
            }
            // The cursor is drawn 2 pixels left of the selected item's left edge, on the item's
            // row y.
            Menu.DrawCursor(batch, new Vector2(cursorX - 2, cursorY));
            batch.BeginPalette();
        }
    }
}
