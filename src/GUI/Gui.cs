/*
 * Builds the startup and menu dialogs from tiled rects, and loads and draws save postcards. Header
 * rects draw a centred title, a subtitle and help text. The difficulty main rect moves a wrapping
 * cursor and turns the chosen row into two GameState flags. The keyboard preset footer shows the
 * image for the preset under its main rect's cursor and writes the currently bound key characters
 * over it. Each window builds its child rects in its constructor, placing each one under the
 * previous rect's bottom edge, and passes input on to its main rect. Every Render override ends
 * the palette batch, draws its text, and then calls BeginPalette again, so the batch is left open
 * when it returns.
 */
#pragma warning disable 0169, 0649

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Franca;
using Franca.Gui;
using Franca.Localization;
using RalsaFen.Sprites;
using RalsaFen.Entities;

namespace RalsaFen.GUI
{
	#region Header

	/// <summary>
	/// A 25×3 tile header at the window origin; DifficultyRectMain uses this header's Left and
	/// Bottom as its own position.
	/// </summary>
	public class DifficultyRectHeader : WindowRect
	{
		/// <summary>
		/// Sizes are in tiles, and Render multiplies them by Core.TileSize to get pixels.
		/// </summary>
		public const int WindowWidth = 25;
		public const int WindowHeight = 3;

		/// <summary>
		/// These strings are static fields, so every instance shares them.
		/// </summary>
		[Localizable(false, "Header for choosing game difficulty")]
		public static string HeaderText = "Select playstyle";

		[Localizable(false, "Subtext for choosing new game difficulty")]
		public static string HeaderSubtext = "(You can change this at any time later)";

		[Localizable(false, "Directions shown above difficulty window")]
		public static string Help = "[[ACCEPT]]Accept [[CANCEL]]Back";

		public DifficultyRectHeader()
			: base(0, 0, WindowWidth, WindowHeight)
		{
		}

		/// <summary>
		/// The title is drawn 8 px below the top, centred on the rect's pixel width, and the
		/// subtitle 16 px below that; with a tile size of 8, for example, the centre is x + 100.
		/// </summary>
		public override void Render(SpriteBatch batch, int x, int y, Palette pal)
		{
			base.Render(batch, x, y, pal);
			// The font draws below happen with the palette batch ended and reopen it only at the
			// end.
			batch.End();

			// Header text
			int textY = y + 8;
			MainFont.DrawAligned(HeaderText, new Vector2(
				x + (Rect.Width * Core.TileSize) / 2,
				textY), Core.Colors.TextColor, HAlign.Center, VAlign.Top, Core.Colors.TextStroke);
			textY += 16;
			MainFont.DrawAligned(HeaderSubtext, new Vector2(
				x + (Rect.Width * Core.TileSize) / 2,
				textY), Core.Colors.TextColor, HAlign.Center, VAlign.Top, Core.Colors.TextStroke);

			// Help text
			int helpX = x - (Rect.Left * Core.TileSize);
			// Taking the rect's own tile offset back out gives the window origin for the help
			// text; because this rect sits at (0, 0), helpX equals x here.
			int helpY = y - (Rect.Top * Core.TileSize);
			Window.DrawHelpText(Help, helpX, helpY);

			// Reopens the palette batch that was open when base.Render drew the frame.
			batch.BeginPalette();
		}
	}

	/// <summary>
	/// Uses the same layout as the difficulty header, but is 28 tiles wide and its help labels
	/// cancel as Default.
	/// </summary>
	public class KbPresetRectHeader : WindowRect
	{
		public const int WindowWidth = 28;
		public const int WindowHeight = 3;

		[Localizable(false, "Header for picking keyboard preset at startup")]
		public static string HeaderText = "Choose a keyboard preset";

		[Localizable(false, "Subtext for picking keyboard preset at startup")]
		public static string HeaderSubtext = "(You can customize further in the options menu)";

		[Localizable(false, "Directions shown above keyboard presets window")]
		public static string Help = "[[ACCEPT]]Accept [[CANCEL]]Default";

		public KbPresetRectHeader()
			: base(0, 0, WindowWidth, WindowHeight)
		{
		}

		public override void Render(SpriteBatch batch, int x, int y, Palette pal)
		{
			base.Render(batch, x, y, pal);
			batch.End();

			// Header text
			int textY = y + 8;
			MainFont.DrawAligned(HeaderText, new Vector2(
				x + (Rect.Width * Core.TileSize) / 2,
				textY), Core.Colors.TextColor, HAlign.Center, VAlign.Top, Core.Colors.TextStroke);
			textY += 16;
			MainFont.DrawAligned(HeaderSubtext, new Vector2(
				x + (Rect.Width * Core.TileSize) / 2,
				textY), Core.Colors.TextColor, HAlign.Center, VAlign.Top, Core.Colors.TextStroke);

			// Help text
			int helpX = x - (Rect.Left * Core.TileSize);
			int helpY = y - (Rect.Top * Core.TileSize);
			Window.DrawHelpText(Help, helpX, helpY);

			batch.BeginPalette();
		}
	}

	#endregion

	#region Main

	/// <summary>
	/// Three selectable rows under the difficulty header; Accept writes the choice into
	/// Core.GameState and then invokes Close.
	/// </summary>
	public class DifficultyRectMain : WindowRect
	{
		public const int WindowWidth = 25;
		public const int WindowHeight = 5;

		/// <summary>
		/// The canceled flag tells the owner whether to continue; Accept in this class always
		/// passes false.
		/// </summary>
		public delegate void DifficultyCloseDelegate(GameInput e, bool canceled);

		/// <summary>
		/// Numeric values double as row indices in Render and as the arithmetic in Move, which
		/// wraps back to Narrative explicitly, so Narrative must stay 0 and the values must stay
		/// contiguous.
		/// </summary>
		public enum CursorPos
		{
			Narrative,
			Easy,
			Hard,
		}

		[Localizable(false, "Text for narrative mode difficulty")]
		public static string NarrativeText = "Out for a leisurely stroll";

		[Localizable(false, "Text for easy difficulty")]
		public static string EasyText = "I like having options";

		[Localizable(false, "Text for hard difficulty")]
		public static string HardText = "I enjoy a challenge";

		/// <summary>
		/// All enum values sorted by number, so Render draws rows in enum order and Move reads the
		/// last entry as the upper bound.
		/// </summary>
		private static CursorPos[] allOptions = Enum.GetValues(typeof(CursorPos)).Cast<CursorPos>().OrderBy(v => (int)v).ToArray();

		private CursorPos cursor;

		public DifficultyCloseDelegate Close;

		/// <summary>
		/// Placed at the header's left edge and bottom so the two rects stack with no gap.
		/// </summary>
		public DifficultyRectMain(DifficultyRectHeader header, DifficultyCloseDelegate close)
			: base(header.Rect.Left, header.Rect.Bottom, WindowWidth, WindowHeight)
		{
			this.Close = close;
		}

		public override void Reset()
		{
			// Reset always selects Easy; SelectDifficultyFromGameState overrides this when called
			// afterwards.
			this.cursor = CursorPos.Easy;
		}

		/// <summary>
		/// Reverses Accept's mapping. ArcadeRevive alone selects Narrative, whatever
		/// InLevelInventory is; otherwise InLevelInventory selects Easy; both false select Hard.
		/// </summary>
		public void SelectDifficultyFromGameState()
		{
			if (Core.GameState.ArcadeRevive)
			{
				this.cursor = CursorPos.Narrative;
				return;
			}
			if (Core.GameState.InLevelInventory)
			{
				this.cursor = CursorPos.Easy;
				return;
			}
			this.cursor = CursorPos.Hard;
		}

		/// <summary>
		/// Narrative sets both flags true, Easy sets only InLevelInventory, and Hard clears both;
		/// the flags are written before Close so the callback already sees the new state.
		/// </summary>
		public void Accept(GameInput e)
		{
			switch (this.cursor)
			{
				case CursorPos.Narrative:
					Core.GameState.ArcadeRevive = true;
					Core.GameState.InLevelInventory = true;
					break;
				case CursorPos.Easy:
					Core.GameState.ArcadeRevive = false;
					Core.GameState.InLevelInventory = true;
					break;
				case CursorPos.Hard:
					Core.GameState.ArcadeRevive = false;
					Core.GameState.InLevelInventory = false;
					break;
			}

			// Close window
			if (Close != null)
				Close(e, false);
		}

		/// <summary>
		/// None returns without sound. Left and Right leave the cursor unchanged but still play the
		/// move sound.
		/// </summary>
		public void Move(InputDirection dir, GameInput e)
		{
			if (dir == InputDirection.None)
				return;

			if (dir == InputDirection.Up || dir == InputDirection.Down)
			{
				// The cast can briefly produce an out-of-range value; for example, Up from
				// Narrative gives -1, which becomes Hard, and Down from Hard gives 3, which
				// becomes Narrative.
				this.cursor = (CursorPos)((int)this.cursor + (dir == InputDirection.Up ? -1 : 1));
				CursorPos last = allOptions[allOptions.Length - 1];
				if ((int)this.cursor < 0)
					this.cursor = last;
				if ((int)this.cursor > (int)last)
					this.cursor = CursorPos.Narrative;
			}

			Menu.PlayMoveSound();
		}

		/// <summary>
		/// Rows start 16 px below the rect top and are 16 px apart, each centred on fx; the cursor
		/// is drawn 2 px left of the selected row's text.
		/// </summary>
		public override void Render(SpriteBatch batch, int x, int y, Palette pal)
		{
			base.Render(batch, x, y, pal);
			batch.End();

			const int FontHeight = 16;

			// Calculate dims
			const int DeltaY = 16;
			int textY = y + DeltaY;
			int fx = Calc.Floor(x + (Rect.Width * Core.TileSize) / 2f);
			// The cursor's y comes from the raw enum index, so Hard (2) lands at textY + 32; selfx
			// is corrected inside the loop once the selected text has been measured.
			int selfx = fx, sely = textY + ((int)this.cursor * FontHeight);

			foreach (CursorPos pos in allOptions)
			{
				string text;
				switch (pos)
				{
					case CursorPos.Narrative:
						text = NarrativeText;
						break;
					case CursorPos.Easy:
						text = EasyText;
						break;
					case CursorPos.Hard:
						text = HardText;
						break;
					// A value without a case here would be skipped without advancing textY, while
					// sely still uses its index, so each enum member needs its own text case.
					default:
						continue;
				}
				SizeF size = MainFont.Measure(text, false, 0, 0);

				// Draw text
				MainFont.Draw(text, new Vector2(
					(int)(fx - (size.Width / 2)),
					textY), Core.Colors.TextColor, Core.Colors.TextStroke);

				// Next row
				if (pos == this.cursor)
					selfx = (int)(fx - (size.Width / 2));
				textY += FontHeight;
			}

			// Cursor
			Menu.DrawCursor(batch, new Vector2(selfx - 2, sely), true, false);

			batch.BeginPalette();
		}

		/// <summary>
		/// Lets callers read the selected row without changing it.
		/// </summary>
		public CursorPos CurrentCursor
		{
			get
			{
				return this.cursor;
			}
		}
	}

	/// <summary>
	/// Sits under KbPresetRectMain and shows the preset chosen by that rect's cursor, re-reading
	/// the cursor on each render.
	/// </summary>
	public class KbPresetRectFooter : WindowRect
	{
		public const int WindowWidth = 28;
		public const int WindowHeight = 5;

		private KbPresetRectMain main;
		
		public KbPresetRectFooter(KbPresetRectMain main)
			: base(main.Rect.Left, main.Rect.Bottom, WindowWidth, WindowHeight)
		{
			this.main = main;
		}

		public override void Render(SpriteBatch batch, int x, int y, Palette pal)
		{
			base.Render(batch, x, y, pal);

			// Draw preset images
			batch.End();
			// Pixel size of this rect, used to centre the preset image.
			int width = (this.Rect.Width * Core.TileSize);
			int height = (this.Rect.Height * Core.TileSize);
			// The image is drawn in its own non-palette batch with point filtering, and that batch
			// is ended before the text pass.
			batch.Begin(BatchSortMode.Deferred, TextureFilter.Point, TextureWrap.ClampToEdge);
			Texture texture;
			switch (this.main.CurrentCursor)
			{
				// Any cursor value not listed falls back to the ZXC image.
				default:
					texture = Assets.Get<Texture>(AssetType.KbPresetZXC);
					break;
				case KbPresetRectMain.CursorPos.ASD:
					texture = Assets.Get<Texture>(AssetType.KbPresetASD);
					break;
				case KbPresetRectMain.CursorPos.JKL:
					texture = Assets.Get<Texture>(AssetType.KbPresetJKL);
					break;
				case KbPresetRectMain.CursorPos.Modifiers:
					texture = Assets.Get<Texture>(AssetType.KbPresetMods);
					break;
				case KbPresetRectMain.CursorPos.WASD:
					texture = Assets.Get<Texture>(AssetType.KbPresetWASD);
					break;
			}
			// Integer centring; for example, a 224×40 px rect with a 200×30 image offsets it by
			// (12, 5).
			Vector2 texturePos = new Vector2(
				x + (width - texture.Width) / 2,
				y + (height - texture.Height) / 2);
			batch.Draw(texture, texturePos, Color.White);
			batch.End();

			// Write text over preset images.
			switch (main.CurrentCursor)
			{
				default:
					// Z X C row
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardZ, Core.Container.Input), texturePos + new Vector2(25, 33), 
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardX, Core.Container.Input), texturePos + new Vector2(25, 33) + new Vector2(9, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardC, Core.Container.Input), texturePos + new Vector2(25, 33) + new Vector2(18, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					break;
				case KbPresetRectMain.CursorPos.ASD:
					// A S D row
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardA, Core.Container.Input), texturePos + new Vector2(20, 22),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardS, Core.Container.Input), texturePos + new Vector2(20, 22) + new Vector2(9, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardD, Core.Container.Input), texturePos + new Vector2(20, 22) + new Vector2(18, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					break;
				case KbPresetRectMain.CursorPos.JKL:
					// J K L row
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardJ, Core.Container.Input), texturePos + new Vector2(74, 22),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardK, Core.Container.Input), texturePos + new Vector2(74, 22) + new Vector2(9, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardL, Core.Container.Input), texturePos + new Vector2(74, 22) + new Vector2(18, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					break;
				// The modifiers image gets no letters drawn over it.
				case KbPresetRectMain.CursorPos.Modifiers:
					break;
				// Draws the JKL row at the same offsets as the JKL case, plus W at (26, 11) above
				// the A S D row at the ASD offsets.
				case KbPresetRectMain.CursorPos.WASD:
					// J K L row
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardJ, Core.Container.Input), texturePos + new Vector2(74, 22),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardK, Core.Container.Input), texturePos + new Vector2(74, 22) + new Vector2(9, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardL, Core.Container.Input), texturePos + new Vector2(74, 22) + new Vector2(18, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);

					// W A S D row
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardW, Core.Container.Input), texturePos + new Vector2(26, 11),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardA, Core.Container.Input), texturePos + new Vector2(20, 22),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardS, Core.Container.Input), texturePos + new Vector2(20, 22) + new Vector2(9, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					MainFont.Draw(Core.KeyboardFont, KbBindings.GetKeyChar(Key.KeyboardD, Core.Container.Input), texturePos + new Vector2(20, 22) + new Vector2(18, 0),
						Core.Colors.TextColor, Core.Colors.TextStroke);
					break;
			}
			
			// The text pass ran with no batch open, so the palette batch is reopened here.
			batch.BeginPalette();
		}
	}

	#endregion

	#region Footer

	#endregion

	#region Windows
	/// <summary>
	/// Stacks header, main and footer rects and passes Move and Accept to the main rect. The main
	/// rect's close callback is this window's private Close method.
	/// </summary>
	public class DifficultyWindow : Window
	{
		private System.Action openNewGame;
		private GuiCloseDelegate close;

		private DifficultyRectHeader header;
		private DifficultyRectMain main;
		private DifficultyRectFooter footer;

		public DifficultyWindow(GuiCloseDelegate close, Action openNewGame)
		{
			this.close = close;
			this.openNewGame = openNewGame;

			// Create rects
			AddChild(header = new DifficultyRectHeader());
			// The private Close method group becomes the main rect's DifficultyCloseDelegate.
			AddChild(main = new DifficultyRectMain(header, Close));
			AddChild(footer = new DifficultyRectFooter(main));
		}

		/// <summary>
		/// Resets all three child rects.
		/// </summary>
		public override void Reset()
		{
			this.header.Reset();
			this.main.Reset();
			this.footer.Reset();
		}

		/// <summary>
		/// With no game state loaded, the cursor keeps whatever Reset last set, which is Easy.
		/// </summary>
		public void SelectDifficultyFromGameState()
		{
			if (Core.GameState == null)
				return;
			this.main.SelectDifficultyFromGameState();
		}

		public override void Move(InputDirection dir, GameInput e)
		{
			this.main.Move(dir, e);
		}

		public override void Accept(GameInput e)
		{
			this.main.Accept(e);
		}
		
		/// <summary>
		/// The parent window is closed first, and only then is openNewGame run, unless the close
		/// was canceled.
		/// </summary>
		private void Close(GameInput e, bool canceled)
		{
			// Close parent window
			if (close != null)
				close(e);

			// Open new place if not canceled
			if (!canceled && this.openNewGame != null)
				openNewGame();
		}
	}

	/// <summary>
	/// Wraps a single rect and passes Move, Accept and Special to it; FlagName is a public constant
	/// that callers can use.
	/// </summary>
	public class BonusRealmMsgWindow : Window
	{
		public const string FlagName = "Bonus Realm Message Seen";
		private BonusRealmMsgRectMain main;

		public BonusRealmMsgWindow(GuiCloseDelegate close)
		{
			AddChild(main = new BonusRealmMsgRectMain(close));
		}

		public override void Reset()
		{
			this.main.Reset();
		}

		public override void Move(InputDirection dir, GameInput e)
		{
			this.main.Move(dir, e);
		}

		public override void Accept(GameInput e)
		{
			this.main.Accept(e);
		}

		public override void Special(GameInput e)
		{
			this.main.Special(e);
		}
	}

	/// <summary>
	/// Follows the same single-rect pattern as BonusRealmMsgWindow, with its own flag-name
	/// constant.
	/// </summary>
	public class MerchantTutorialWindow : Window
	{
		public const string FlagName = "World2 Cat Shop Tutorial Seen";
		private MerchantTutorialRectMain main;

		public MerchantTutorialWindow(GuiCloseDelegate close)
		{
			AddChild(main = new MerchantTutorialRectMain(close));
		}

		public override void Reset()
		{
			this.main.Reset();
		}

		public override void Move(InputDirection dir, GameInput e)
		{
			this.main.Move(dir, e);
		}

		public override void Accept(GameInput e)
		{
			this.main.Accept(e);
		}

		public override void Special(GameInput e)
		{
			this.main.Special(e);
		}
	}
	
	/// <summary>
	/// A 22×2 title bar. Accept does nothing and Move only plays the move sound; DrawInto centres
	/// the title both ways inside the rect's pixel bounds.
	/// </summary>
	public class OptionsRectHeader : WindowRect
	{
		public const int WindowWidth = 22;
		public const int WindowHeight = 2;

		[Localizable(false, "Header for options window")]
		public static string HeaderText = "Options";

		public OptionsRectHeader()
			: base(0, 0, WindowWidth, WindowHeight)
		{
		}

		public override void Reset()
		{
		}

		public void Accept(GameInput e)
		{
		}

		public void Move(InputDirection dir, GameInput e)
		{
			Menu.PlayMoveSound();
		}

		public override void Render(SpriteBatch batch, int x, int y, Palette pal)
		{
			base.Render(batch, x, y, pal);
			batch.End();
			MainFont.DrawInto(HeaderText, new Rectangle(x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize), Core.Colors.TextColor,
				HAlign.Center, VAlign.Center, false, true, Core.Colors.TextStroke);
			batch.BeginPalette();
		}
	}
	
	/// <summary>
	/// Uses the same title-bar pattern as OptionsRectHeader, 26 tiles wide.
	/// </summary>
	public class NewGameRectHeader : WindowRect
	{
		public const int WindowWidth = 26;
		public const int WindowHeight = 2;

		[Localizable(false, "Header for new game window, where players can customize the color and style of a postcard")]
		public static string HeaderText = "Design your magic postcard";

		public NewGameRectHeader()
			: base(0, 0, WindowWidth, WindowHeight)
		{
		}

		public override void Reset()
		{
		}

		public void Accept(GameInput e)
		{
		}

		public void Move(InputDirection dir, GameInput e)
		{
			Menu.PlayMoveSound();
		}

		public override void Render(SpriteBatch batch, int x, int y, Palette pal)
		{
			base.Render(batch, x, y, pal);
			batch.End();
			MainFont.DrawInto(HeaderText, new Rectangle(x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize), Core.Colors.TextColor,
				HAlign.Center, VAlign.Center, false, true, Core.Colors.TextStroke);
			batch.BeginPalette();
		}
	}

	/// <summary>
	/// Loads save files into a list that the main rect shares and draws save postcards. The static
	/// animation state is shared by every instance.
	/// </summary>
	public class ContinueWindow : Window
	{
		private ContinueRectMain main;
		/// <summary>
		/// The same list instance is handed to ContinueRectMain, so it must be refilled in place
		/// and never replaced.
		/// </summary>
		private List<GameState> saves;

		public GuiCloseDelegate Close;

		/// <summary>
		/// defaultAnimState is not advanced by the code here, so sprites drawn with it keep a fixed
		/// frame.
		/// </summary>
		private static AnimState defaultAnimState = new AnimState();
		private static AnimState[] playerAnimStates = new AnimState[16];
		private static AnimState coinAnimState = new AnimState();
		/// <summary>
		/// Creates a slot's state on first use. Indices outside 0..15, such as 16 or -1, get the
		/// shared default state rather than a slot of their own.
		/// </summary>
		private static AnimState GetAnimState(int index)
		{
			if (index < 0 || index >= playerAnimStates.Length)
				return defaultAnimState;
			return playerAnimStates[index] ?? (playerAnimStates[index] = new AnimState());
		}

		public static ISpriteFrame SaveCardSprite
		{
			get
			{
				return Assets.Get<ISprite>(AssetType.SaveCard).GetIdle(defaultAnimState, false);
			}
		}
		/// <summary>
		/// Pixel area for the character, relative to the card's top-left corner; its right edge is
		/// 83 and its bottom is 59.
		/// </summary>
		public static Rectangle PlayerRect
		{
			get
			{
				return new Rectangle(
					10,
					8,
					73,
					51);
			}
		}
		/// <summary>
		/// Sizes the stamp with emote frame 1, which matches the frame DrawSaveCard uses when
		/// state.Stamp is 0.
		/// </summary>
		public static Vector2 GetStampPos(double saveCardX, double saveCardY)
		{
			ISpriteFrame backgroundSprite = SaveCardSprite;
			ISpriteFrame stampSprite = Assets.Get<ISprite>(AssetType.Stamp).GetEmote(defaultAnimState, false, 1);
			return GetStampPos(saveCardX, saveCardY,
				backgroundSprite.Width, backgroundSprite.Height,
				stampSprite.Width, stampSprite.Height);
		}
		/// <summary>
		/// Uses the same inset from the right edge and from the top, so the stamp sits against the
		/// right side and is centred vertically except for the 1 px lift, floored to whole pixels.
		/// </summary>
		public static Vector2 GetStampPos(double saveCardX, double saveCardY,
			int backgroundWidth, int backgroundHeight, int stampWidth, int stampHeight)
		{
			// For example, a 64-pixel-high card and a 32-pixel stamp give inset = 16. The stamp then
			// goes 16 pixels in from the right edge and 15 pixels down, because of the -1.
			int inset = (backgroundHeight - stampHeight) / 2;
			return new Vector2(
				saveCardX + backgroundWidth - inset - stampWidth,
				saveCardY + inset - 1).Floor();
		}
		/// <summary>
		/// Draws one save postcard at pos for a GameState, with sprites, stamp, switch blocks,
		/// world, coins and date. The animate flag drives both motion and the choice between active
		/// and inactive text colours. It leaves the batch ended on return, unlike the Render
		/// overrides.
		/// </summary>
		public static void DrawSaveCard(SpriteBatch batch, Vector2 pos, GameState state, bool animate)
		{
			// Without animation the coin is held at frame 2.0.
			coinAnimState.Frame = (animate ? Coin.GetCoinFrame() : 2.0);

			ISprite characterSprite = Assets.Get<ISprite>(AssetType.YuzuDefaultSprite);
			// The character defaults to the Yuzu sprite; only PlayerType.Kiri switches it.
			switch (state.ActivePlayer)
			{
				case PlayerType.Kiri:
					characterSprite = Assets.Get<ISprite>(AssetType.KiriSprite);
					break;
			}
			AnimState playerAnimState;
			if (animate)
			{
				playerAnimState = GetAnimState(0);
				// The one state at index 0 advances 10 frames per real second on every animated
				// call.
				playerAnimState.Frame += Time.RealElapsed.TotalSeconds * 10;
			}
			else
				playerAnimState = defaultAnimState;
			ISpriteFrame playerSprite = characterSprite.GetIdle(playerAnimState, false);
			ISpriteFrame saveCard = SaveCardSprite;
			// Stamp and icon indices are offset by one when choosing emote frames.
			ISpriteFrame postcardStamp = Assets.Get<ISprite>(AssetType.Stamp).GetEmote(defaultAnimState, false, state.Stamp + 1);
			ISpriteFrame postcardStampIcon = Assets.Get<ISprite>(AssetType.StampIcon).GetEmote(defaultAnimState, false, state.StampIcon + 1);
			Vector2 postcardStampPos = GetStampPos(pos.X, pos.Y, saveCard.Width, saveCard.Height, postcardStamp.Width, postcardStamp.Height);
			// The card and both stamp layers are tinted with the save's postcard palette colour.
			Color postcardColor = state.PostcardPalette.ToColor();

			// Postcard & yuzu
			batch.BeginPalette();
			ISpriteFrameExtensions.Draw(batch, saveCard, pos, postcardColor, 0f);
			ISpriteFrameExtensions.Draw(batch, postcardStamp, postcardStampPos, postcardColor, 0f);
			ISpriteFrameExtensions.Draw(batch, postcardStampIcon, postcardStampPos, postcardColor, 0f);

			// Centres the character in PlayerRect; for example, a 33 px wide sprite gives 10 + (73
			// − 33) / 2 = 30.
			int pix = PlayerRect.Left + (PlayerRect.Width - playerSprite.Width) / 2;
			int piy = PlayerRect.Top + (PlayerRect.Height - playerSprite.Height) / 2;
			ISpriteFrameExtensions.Draw(batch, playerSprite, pos + new Vector2(pix, piy), Palette.DefaultColor, 0f);

			// The switch row starts at (99, 37) on the card, and each block moves 24 px right.
			int tx = PlayerRect.Right + 16, ty = PlayerRect.Bottom - 24 + 2;
			ISprite bangBlockSprite = Assets.Get<ISprite>(AssetType.BangBlockSprite);
			for (int i = 0; i < GameState.DefaultSwitchTypes.Count; i++)
			{
				string switchType = GameState.DefaultSwitchTypes[i];
				bool active = state.IsSwitchBlockActive(switchType);
				ISpriteFrame image = active ? BangBlock.GetActiveSwitch(bangBlockSprite, defaultAnimState) : BangBlock.GetInactiveSwitch(bangBlockSprite, defaultAnimState);
				// Each switch block is tinted by the palette registered as "switch-" plus its type
				// name.
				Color color = Palette.GetPalette("switch-" + switchType).ToColor();
				ISpriteFrameExtensions.Draw(batch, image, pos + new Vector2(tx, ty), color, 0f);
				tx += 24;
			}

			// World mapName
			int textx = PlayerRect.Right + 16, texty = PlayerRect.Top + 6;
			ISpriteFrame coinSprite = Assets.Get<ISprite>(AssetType.CoinSprite).GetStanding(coinAnimState, false);
			int coinx = textx + 32, coiny = texty;
			ISpriteFrameExtensions.Draw(batch, coinSprite, pos + new Vector2(coinx, coiny), Palette.DefaultColor, 0f);
			// The palette batch ends here because the font draws that follow run outside it.
			batch.End();
			// Non-animated cards use the inactive text colours.
			Color textColor = animate ? Core.Colors.TextColor : Core.Colors.InactiveTextColor;
			Color strokeColor = animate ? Core.Colors.TextStroke : Core.Colors.InactiveTextStroke;
			MainFont.Draw(state.GetWorldIndicatorString(), pos + new Vector2(textx, texty + 1), textColor, strokeColor);
			MainFont.Draw(StringCache.ToStringCached(state.Coins), pos + new Vector2(coinx + 19, coiny + 1), textColor, strokeColor);

			// Date
			MainFont.DrawAligned(state.GetSaveDateString(), new Vector2(postcardStampPos.X - 16, pos.Y + texty + 1), textColor, HAlign.Right, VAlign.Top, strokeColor);
		}

		/// <summary>
		/// The main rect gets _Close, not the public Close field, so Close can be reassigned after
		/// construction.
		/// </summary>
		public ContinueWindow(GuiCloseDelegate close)
		{
			this.Close = close;
			this.saves = new List<GameState>();

			// Create rects
			AddChild(main = new ContinueRectMain(_Close, this.saves));
		}

		/// <summary>
		/// Returns true at the first .sav file that loads to a non-null state. Read or parse
		/// failures are ignored, and an empty folder gives false. Errors from enumerating the
		/// folder itself happen outside the try.
		/// </summary>
		public bool HasAnySave()
		{
			string root = Paths.SaveRoot;
			string[] files = Directory.EnumerateFiles(root, "*.sav").ToArray();

			foreach (string file in files)
			{
				try
				{
					var json = new BinJsonReader().Read(file);
					var gameState = GameState.Load(
						Platform.GetFileName(file), json, Palette.RegisterPalette(GameState.DefaultPostcardColors));
					if (gameState != null)
						return true;
				}
				catch { }
			}
			return false;
		}

		/// <summary>
		/// Refills the shared list from disk. Unreadable files are logged to the console and
		/// skipped, and files that load as null are left out.
		/// </summary>
		public void ReadSaves()
		{
			// Cleared in place, not replaced, so ContinueRectMain keeps seeing the same list.
			this.saves.Clear();
			string root = Paths.SaveRoot;
			string[] files = Directory.EnumerateFiles(root, "*.sav").ToArray();

			foreach (string file in files)
			{
				string filePath = file;
				try
				{
					JVal json = new BinJsonReader().Read(filePath);

					var gameState = GameState.Load(
						Platform.GetFileName(file), json, Palette.RegisterPalette(GameState.DefaultPostcardColors));
					if (gameState != null)
						this.saves.Add(gameState);
				}
				catch (Exception e)
				{
					Console.WriteLine("Warning! Could not read save file '" + filePath + "':");
					Console.WriteLine(e.ToString());
				}
			}

			// Sort by date
			this.saves.Sort((a, b) =>
			{
				if (a.Date < b.Date)
					return 1;
				if (a.Date > b.Date)
					return -1;
				return 0;
			});
		}

		public override void Reset()
		{
			this.main.Reset();
		}

		public override void Move(InputDirection dir, GameInput e)
		{
			this.main.Move(dir, e);
		}

		public override void Accept(GameInput e)
		{
			this.main.Accept(e);
		}

		/// <summary>
		/// Reads the Close field when called, so a null or reassigned callback is honoured.
		/// </summary>
		private void _Close(GameInput e)
		{
			if (Close != null)
				Close(e);
		}

		/// <summary>
		/// Reflects only the last ReadSaves call; unlike HasAnySave, it does not touch the disk.
		/// </summary>
		public bool HasSaves
		{
			get { return this.saves != null && this.saves.Count > 0; }
		}
	}
	#endregion
}
