/*
 * Draws and drives the inventory grid, which shows 17 columns by 3 visible rows over a flat item
 * list. Slot index is row * 17 + column. The selected column and row are read from and written to
 * the game's inventory state rather than this window. Accept either uses the selected item through
 * the current mode's TryUse, or, once Special has armed recycle confirmation, removes it. Move
 * wraps left and right and scrolls up and down through ScrollableWindow. Render draws slots and
 * items, ends the batch to draw the cursor, scroll marks and help, and then begins it again.
 */
using System;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
	public class InventoryRectMain : WindowRect {
		#region Menu description text
		[Franca.Localization.Localizable(false, "Directions shown above inventory window")]
		public static string InventoryHelp = "[[USE]]Use [[RECYCLE]]Recycle [[CANCEL]]Back";
		[Franca.Localization.Localizable(false, "Directions shown above inventory window when confirming an item should be recycled")]
		public static string ConfirmHelp   = "[[ACCEPT]]Destroy [[CANCEL]]Cancel";
		#endregion

		public const int IconsX = 17;
		public const int IconsY = 3;

		public bool RecycleConfirm = false;
		
		/// <summary>
		/// Proxies the inventory state: reads give a default value and writes are dropped while no
		/// inventory exists.
		/// </summary>
		ScrollableWindowState selY {
			get {
				if (Core.GameState == null || Core.GameState.ActiveState == null || Core.GameState.Inventory == null)
					return default(ScrollableWindowState);
				return Core.GameState.Inventory.SelY;
			} set {
				if (Core.GameState == null || Core.GameState.ActiveState == null || Core.GameState.Inventory == null)
					return;
				Core.GameState.Inventory.SelY = value;
			}
		}
		int selX {
			get {
				if (Core.GameState == null || Core.GameState.ActiveState == null || Core.GameState.Inventory == null)
					return 0;
				return Core.GameState.Inventory.SelX;
			} set {
				if (Core.GameState == null || Core.GameState.ActiveState == null || Core.GameState.Inventory == null)
					return;
				Core.GameState.Inventory.SelX = value;
			}
		}
		
		/// <summary>
		/// Window is Ceiling(17 + 2) = 19 tiles wide and 4 tiles tall.
		/// </summary>
		public InventoryRectMain(GuiCloseDelegate close) : base(0, 0, Calc.Ceiling(IconsX + 2d), 4) {
			this.Close = close;
		}
		public GuiCloseDelegate Close;
		
		public override void Reset() {
			// Only the confirm flag is cleared; the selection stays in the game state.
			RecycleConfirm = false;
		}
		
		public void Accept(GameInput e) {
			if (RecycleConfirm) {
				RecycleConfirm = false;
				// Selected is the absolute row, so row 2, column 5 gives 2 * 17 + 5 = 39.
				int index = selY.Selected * IconsX + selX;
				// An empty slot ends confirmation without removing anything.
				if (Core.GameState.Inventory.Contents[index].GetProps() == null)
					return;
				Core.GameState.Inventory.Remove(index);
				Menu.PlayAcceptSound();
			} else {
				if (!(Core.CurrentMode is IModeWithInventory)) {
					Console.WriteLine("Warning! Couldn't use inventory item in mode '" + (Core.CurrentMode != null ? Core.CurrentMode.GetType().ToString() : "???") + ", mode does not implement IModeWithInventory");
					return;
				}
				
				int index = selY.Selected * IconsX + selX;
				InventoryItems item   = Core.GameState.Inventory.Contents[index];
				InventoryItemProps props = item.GetProps();
				if (props == null)
					return;
				
				// The item is removed and the window closed only when the mode reports it was
				// used; otherwise the wrong sound plays.
				if (((IModeWithInventory)Core.CurrentMode).TryUse(item, props)) {
					Core.GameState.Inventory.Remove(index);
					if (Close != null) Close(e);
				} else {
					Audio.PlaySound(AssetType.SfxWrong);
				}
			}
		}

		/// <summary>
		/// The first cancel while confirming only leaves confirmation and keeps the window open;
		/// the next cancel allows closing.
		/// </summary>
		public bool TryClose(GameInput e) {
			if (RecycleConfirm) {
				RecycleConfirm = false;
				Menu.PlayCancelSound();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only the primary Menu3 binding arms recycling. Empty slots are ignored, and pressing
		/// again while armed does nothing.
		/// </summary>
		public void Special(GameInput e) {
			if (!Bindings.IsPrimary(BindType.Menu3, e))
				return;
			int index = selY.Selected * IconsX + selX;
			if (Core.GameState.Inventory.Contents[index].GetProps() == null)
				return;
			if (!RecycleConfirm) {
				RecycleConfirm = true;
				Menu.PlayAcceptSound();
			}
		}
		
		int GetNumberOfRows() {
			int lastIndex = (Core.GameState == null || Core.GameState.Inventory == null) ? 0 : Core.GameState.Inventory.Contents.LastIndex;
			// Rows must hold the last used index and also reach at least View + 3. For example,
			// LastIndex 40 gives 40 / 17 + 1 = 3 rows, but a view at row 1 raises this to 4.
			return Math.Max(Math.Max(0, lastIndex / IconsX + 1), selY.View + IconsY);
		}

		public void Move(InputDirection dir, GameInput e) {
			// Cursor movement is frozen while a recycle is awaiting confirmation.
			if (RecycleConfirm) return;
			
			bool play = true;
			
			switch (dir) {
				case InputDirection.Left:
					selX--;
					if (selX < 0)
						selX = IconsX - 1;
					break;
				case InputDirection.Right:
					selX++;
					if (selX >= IconsX)
						selX = 0;
					break;
				case InputDirection.Up:
				case InputDirection.Down:
					// Copied to a local because a property cannot be passed by ref; it is written
					// back after the move.
					ScrollableWindowState selY = this.selY;
					// No move sound plays when MoveCursor reports that the cursor did not move.
					if (!ScrollableWindow.MoveCursor(ref selY, GetNumberOfRows(), IconsY, dir))
						play = false;
					this.selY = selY;
					break;
			}
			
			if (play) Menu.PlayMoveSound();
		}
		
		public override void Render(SpriteBatch batch, int x, int y, Palette pal) {
			base.Render(batch, x, y, pal);
			
			// Calculate item position
			const int rectWidth = IconsX;
			const int rectHeight = IconsY;
			// Slot spacing reuses the column count, so slots are 17 pixels apart.
			const int iconSize = rectWidth;
			int gridX = x + (Rect.Width * Core.TileSize - 16 * rectWidth - 16) / 2;
			int gridY = y + (Rect.Height * Core.TileSize - 16 * rectHeight - 2) / 2;
			
			// Draw item slots
			Color col = pal.ToColor();
			WindowGfx.IGfxType gfx = (Opaque ? WindowGfx.Opaque : WindowGfx.Trans);
			ISpriteFrame spr = gfx.Slot;
			for (int iy = 0; iy < rectHeight; iy++) {
				for (int ix = 0; ix < rectWidth; ix++) {
					int rx = gridX + ix * iconSize;
					int ry = gridY + iy * iconSize;
					Vector2 pos = new Vector2(rx, ry);
					spr.Draw(batch, pos, col);
				}
			}
			
			// Draw items
			InventoryState inv = null;
			if (Core.GameState != null && Core.GameState.Inventory != null)
				inv = Core.GameState.Inventory;
			for (int iy = 0; iy < rectHeight; iy++) {
				for (int ix = 0; ix < rectWidth; ix++) {
					int rx = gridX + ix * iconSize;
					int ry = gridY + iy * iconSize;
					// Anchors each item at its slot offset by (8, 16). DrawItem subtracts half the
					// sprite width and its full height, so the sprite's bottom centre lands on
					// this point.
					Vector2 pos = new Vector2(rx + 8, ry + 16);
					// Adding View makes visible row iy show absolute row View + iy.
					int index = (iy+selY.View) * rectWidth + ix;
					DrawItem(batch, inv, index, pos);
				}
			}
			// The batch is ended before the cursor and overlays are drawn, and begun again in
			// palette mode at the end of Render.
			batch.End();
			
			// Draw cursor
			int relY = selY.Relative;
			// The cursor is drawn only while the selected row lies inside the three visible rows.
			if (!(selX < 0 || relY < 0 || selX >= rectWidth || relY >= rectHeight)) {
				Texture cursor = Assets.Get<Texture>(AssetType.Cursor);
				int cursorX = gridX + selX * iconSize + 6;
				int cursorY = gridY + relY * iconSize + (spr.Height - cursor.Height) / 2;
				Menu.DrawCursor(batch, new Vector2(cursorX, cursorY), true, RecycleConfirm);
			}
			
			// Draw scroll indicators
			ScrollableWindow.DrawScrollIndicators(batch, selY, this, x, y, GetNumberOfRows(), IconsY);
			
			// Draw help text
			Window.DrawHelpText(!RecycleConfirm ? InventoryHelp : ConfirmHelp, x, y);
			batch.BeginPalette();
		}

		/// <summary>
		/// Draws nothing for a missing inventory, an empty slot, an item without properties or a
		/// sprite that fails to load.
		/// </summary>
		private void DrawItem(SpriteBatch batch, InventoryState inv, int index, Vector2 pos) {
			if (inv == null) return;
			InventoryItems item = inv.Contents[index];
			if (item == InventoryItems.None) return;
			InventoryItemProps props = item.GetProps();
			if (props == null) return;
			ISprite itemSpr = Assets.Get<ISprite>(props.Sprite);
			if (itemSpr != null) {
				ISpriteFrame spr = itemSpr.GetIdle(props.Anim);
				pos.X += -spr.Width / 2;
				pos.Y += -spr.Height;
				spr.Draw(batch, pos, Palette.DefaultColor);
			}
		}
	}
}
