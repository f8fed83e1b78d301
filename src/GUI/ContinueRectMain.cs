using System.Collections.Generic;
using Franca;
using RalsaFen.Sprites;
using Localized = Franca.Localization.LocalizableAttribute;
namespace RalsaFen.GUI {
	/// <summary>
	/// This lists the saved games. Accepting a save only continues it while the title screen is the
	/// active mode.
	/// </summary>
	public class ContinueRectMain : WindowRect {

		public const int WindowWidth = 27;
		public const int WindowHeight = 15;
		public const int MinPadding = 4;
		public const int Margin = 8;

		[Localized(false, "Shown if player enters continue menu without having any active saves")]
		public static string NoSavesFoundText = "No saves found";
		[Localized(false, "Directions shown above saved game continue window")]
		public static string Help = "[[ACCEPT]]Continue game [[CANCEL]]Back";

		ScrollableWindowState scroll;
		List<GameState> saves;
		public GuiCloseDelegate Close;

		public ContinueRectMain(GuiCloseDelegate close,
								  List<GameState> saves) : base(0, 0, WindowWidth, WindowHeight) {
			this.saves = saves;
			this.Close = close;
		}

		public override void Reset() {
			this.scroll = new ScrollableWindowState();
		}

		public void Accept(GameInput e) {
			if (saves == null || saves.Count == 0) return;
			// Selected is checked against the current list, because saves can be empty or replaced
			// after Reset.
			if (scroll.Selected < 0 || scroll.Selected >= saves.Count) return;

			Titlescreen title = Core.CurrentMode as Titlescreen;
			if (title == null) return;
			title.ContinueGame(saves[scroll.Selected]);

			Menu.PlayAcceptSound();
		}

		public void Move(InputDirection dir, GameInput e) {
			if (!ScrollableWindow.MoveCursor(ref scroll, saves, VisibleRows, dir)) return;
			Menu.PlayMoveSound();
		}

		public override void Render(SpriteBatch batch, int x, int y, Palette pal) {
			base.Render(batch, x, y, pal);
			// Text is drawn outside the palette batch, so every return path must call BeginPalette
			// again before leaving.
			batch.End();

			// Draw message instead of savefiles if none exist
			if (saves == null || saves.Count == 0) {
				MainFont.DrawInto(NoSavesFoundText, new Rectangle(x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize),
								  Core.Colors.TextColor, HAlign.Centre, VAlign.Centre, true,
								  strokeColor: Core.Colors.TextStroke);
				batch.BeginPalette();
				return;
			}

			ISpriteFrame frame  = ContinueWindow.SaveCardSprite;
			// This centres the card horizontally inside the window. The selected card is then
			// pushed right by Margin.
			int cardX   = x + (Rect.Width * Core.TileSize - frame.Width) / 2;

			// Draws up to visibleRows rows starting from rectangle top
			// Adds offset to already drawn/selected element
			for (int i = 0; i < VisibleRows; i++) {
				// The save list can hold fewer saves than fit on screen, so the loop stops at the
				// last save.
				if (saves == null || (scroll.View + i) >= saves.Count) break;
				bool sel   = scroll.Relative == i;
				int offset = sel ? Margin : 0;
				ContinueWindow.DrawSaveCard(
					batch,
					new Vector2(cardX + offset, GetRowY(y, i)),
					saves[scroll.View + i],
					sel);
				if (sel) {
					Texture cursor = Assets.Get<Texture>(AssetType.Cursor);
					Menu.DrawCursor(batch, new Vector2(cardX + offset, GetRowY(y, i)
										+ (frame.Height - cursor.Height) / 2), true);
				}
			}

			ScrollableWindow.DrawScrollIndicators(batch, scroll, this, x, y, saves, VisibleRows);
			// The help text is positioned from the window origin, found by removing this rect's
			// offset in tiles.
			int wX = x - Rect.Left * Core.TileSize;
			int wY = y - Rect.Top * Core.TileSize;
			Window.DrawHelpText(Help, wX, wY);
			batch.BeginPalette();
		}

		int GetRowY(int winY, int index) {
			ISpriteFrame frame = ContinueWindow.SaveCardSprite;
			// Single row shouldn't bear padding on either side.
			if (VisibleRows <= 1) return winY + (index * (frame.Height + MinPadding));
			// Distribute remaining space between bottom-most cursor
			// and top with equal distance.
			return winY + Calc.Floor(Calc.Lerp(Margin,
											   Rect.Height * Core.TileSize - Margin - frame.Height,
											   index / (double) (VisibleRows - 1)));
		}

		// Calculates how many rows of game saves could be rendered at most within
		// the continue game screen.
		public int VisibleRows {
			get {
				ISpriteFrame frame = ContinueWindow.SaveCardSprite;
				// Usable space excluding padding.
				int  rectH    = Rect.Height * Core.TileSize - Margin * 2;
				// Theoretical number of rows with only border-padding.
				int  borderRows = Calc.Floor((double) (rectH / frame.Height));
				// Clamp if there's only one row to draw
				if (borderRows <= 1) return 1;
				// If the topmost and bottommost rows overlap with eachother,
				// subtract one row and increase the padding instead.
				if ((borderRows * frame.Height) + (borderRows - 1) * MinPadding > rectH) {
					borderRows -= 1;
				}
				return borderRows;
			}
		}
	}
}
