/*
 * Holds the arcade's minigame picker: a list of unlocked games built from game-state flags, a
 * wrapping vertical cursor, and the coin check for starting a game. Reset rebuilds the list and
 * resizes the rect, so it has to run before Move, Render or CurrentCursor give meaningful results.
 * Accept passes no game; it only calls the Close delegate with canceled set to false.
 * CurrentCursor exposes the selected game, and the footer reads it to show descriptions.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.GUI
{
    public class ArcadeRectMain : WindowRect
    {
        public const int WindowWidth = 17;
        public const int WindowHeight = 4;
        /// <summary>
        /// Enum order is not display order; the list shows games in the order Reset adds them.
        /// </summary>
        public enum CursorPos
        {
            HauntedHeist,
            BeetleDash,
            Barkanoid,
            TenguThump,
            MagmaMarathon,
            KappaQuest
        }
        #region Running text

        [Localizable(false, "Menu option for Haunted Heist minigame")]
        public static string HauntedHeistText = "Haunted Heist";

        [Localizable(false, "Menu option for Beetle Dash minigame")]
        public static string BeetleDashText = "Beetle Dash";

        [Localizable(false, "Menu option for Barkanoid minigame")]
        public static string BarkanoidText = "Barkanoid";

        [Localizable(false, "Menu option for Tengu Thump minigame")]
        public static string TenguThumpText = "Tengu Thump";

        [Localizable(false, "Menu option for Magma Marathon minigame")]
        public static string MagmaMarathonText = "Magma Marathon";

        [Localizable(false, "Menu option for Kappa Quest minigame")]
        public static string KappaQuestText = "Kappa Quest";

        private static CursorPos[] allOptions = Franca.EnumHelper
            .GetValues<CursorPos>()
            .OrderBy(v => v)
            .ToArray();

        #endregion
        /// <summary>
        /// An index into options, not a CursorPos value; kept between 0 and options.Count - 1
        /// whenever the list is non-empty.
        /// </summary>
        private int cursor;

        private List<CursorPos> options;

        public delegate void ArcadeCloseDelegate(GameInput e, bool canceled);

        /// <summary>
        /// Invoked by Accept with canceled false once the coin check passes; it may be null, and
        /// then a successful Accept has no visible effect.
        /// </summary>
        public ArcadeCloseDelegate? Close;


        /// <summary>
        /// Placed directly under the header; the height given here is replaced in Reset.
        /// </summary>
        public ArcadeRectMain(ArcadeRectHeader header, ArcadeCloseDelegate? close)
            : base(header.Rect.Left, header.Rect.Bottom, WindowWidth, WindowHeight)
        {
            Close = close;
            options = new List<CursorPos>();
        }

        private void AddIfFlag(CursorPos option, string flag)
        {
            // With no GameState loaded nothing is added, so the list ends up empty.
            if (Core.GameState is { } gs && gs.HasFlag(flag))
                options.Add(option);
        }

        /// <summary>
        /// Puts the cursor back on the first entry and rebuilds options from the unlock flags, so
        /// games unlocked since the last opening appear.
        /// </summary>
        public override void Reset()
        {
            cursor = 0;
            options.Clear();

            // This call order is the on-screen order; for example, Kappa Quest is listed before
            // Barkanoid although it comes last in the enum.
            AddIfFlag(CursorPos.HauntedHeist, "HauntedHeistUnlocked");
            AddIfFlag(CursorPos.BeetleDash, "BeetleDashUnlocked");
            AddIfFlag(CursorPos.KappaQuest, "KappaQuestUnlocked");
            AddIfFlag(CursorPos.Barkanoid, "BarkanoidUnlocked");
            AddIfFlag(CursorPos.TenguThump, "TenguThumpUnlocked");
            AddIfFlag(CursorPos.MagmaMarathon, "MagmaMarathonUnlocked");

            // The height is one tile per game plus two, so three unlocked games give a 5-tile
            // rect.
            Rect = new Rectangle(Rect.Left, Rect.Top, Rect.Width, options.Count + 2);
        }

        public void Accept(GameInput e)
        {
            // Coins are only checked here, not deducted; with too few coins or no game state, the
            // error sound plays and the menu stays open.
            if (Core.GameState == null || Core.GameState.Coins < ArcadeWindow.RequiredCoins)
            {
                Audio.PlaySound(AssetType.SfxWrong);
                return;
            }

            Close?.Invoke(e, false);
        }

        public void Move(InputDirection dir, GameInput e)
        {
            // With an empty list the cursor stays at 0 and no sound plays.
            if (dir == InputDirection.None || options.Count == 0)
                return;

            if (dir == InputDirection.Up || dir == InputDirection.Down)
            {
                // Up from the first entry wraps to the last and Down from the last wraps to 0;
                // with 3 games, cursor 0 plus Up gives -1, which becomes 2.
                cursor += dir == InputDirection.Up ? -1 : 1;

                if (cursor < 0)
                    cursor = options.Count - 1;

                if (cursor >= options.Count)
                    cursor = 0;
            }

            // Left and Right leave the cursor where it is but still play the move sound.
            Menu.PlayMoveSound();
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            batch.End();

            const int optHeight = 16;
            const int optTop = 16;
            // Each title is centered on this x; cursorX starts here and stays here when the list
            // is empty.
            var optCenter = Calc.Floor(x + Rect.Width * Core.TileSize / 2);

            var optY = y + optTop;
            var cursorX = optCenter;
            var cursorY = optY;

            if (options.Count > 0)
            {
                foreach (var option in options)
                {
                    var text = option switch
                    {
                        CursorPos.BeetleDash => BeetleDashText,
                        CursorPos.Barkanoid => BarkanoidText,
                        CursorPos.TenguThump => TenguThumpText,
                        CursorPos.MagmaMarathon => MagmaMarathonText,
                        CursorPos.KappaQuest => KappaQuestText,
                        _ => HauntedHeistText
                    };

                    var size = MainFont.Measure(text);
                    MainFont.Draw(text,
                        new Vector2((int)(optCenter - size.Width / 2), optY),
                        Core.Colors.TextColor, Core.Colors.TextStroke);


                    // The cursor is drawn just left of the selected title's left edge, so its x
                    // depends on that title's measured width.
                    if (option == options[cursor])
                        cursorX = (int)(optCenter - size.Width / 2);

                    optY += optHeight;
                }
            }

            // Rows are 16 pixels apart starting 16 pixels down, so cursor 2 lands 48 pixels below
            // y.
            cursorY = y + optTop + cursor * optHeight;

            Menu.DrawCursor(batch, new Vector2(cursorX - 2, cursorY), true, false);

            batch.BeginPalette();
        }

        /// <summary>
        /// Null when the list is empty, which the footer treats as nothing to describe.
        /// </summary>
        public CursorPos? CurrentCursor => cursor >= 0 && cursor < options.Count ? options[cursor] : null;
    }
}
