/*
 * Lists the fixed keyboard control presets under their header window and applies the chosen one.
 * Up and Down move a cursor that wraps at both ends, and Accept hands the matching preset to
 * KbBindings.SelectPreset and then closes the window. Render draws one row per enum value in
 * ascending order, so each row's position comes from the enum's integer value.
 */
using System.Linq;
using Franca;
using Franca.Gui;
using RalsaFen.Sprites;
using Localized = Franca.Localization.LocalizableAttribute;

namespace RalsaFen.GUI {
	public class KbPresetRectMain : WindowRect {

		#region GUI

		public const int WindowWidth = 28, WindowHeight = 6;
		[Localized(false, "Suffix indicating that the shown control scheme is the default")]
		public static string DefaultText = "(default)";

		#endregion

		#region GUI

		CursorPos cursor = CursorPos.ZXC;
		string defaultText;
		public GuiCloseDelegate Close;

		/// <summary>
		/// The window's top-left tile is the header's left edge and bottom edge, so it sits
		/// directly below the header.
		/// </summary>
		public KbPresetRectMain(KbPresetRectHeader header,
								GuiCloseDelegate close) : base(header.Rect.Left, header.Rect.Bottom,
															   WindowWidth, WindowHeight) {
			this.Close = close;
			// Only measured in Render to find a shared left edge for all rows; it is never drawn
			// itself.
			defaultText = KbBindings.GetKeyChar(Key.Z)
				+ KbBindings.GetKeyChar(Key.X)
				+ KbBindings.GetKeyChar(Key.C)
				+ " + "
				+ KbBindings.GetKeyChar(Key.Up)
				+ KbBindings.GetKeyChar(Key.Left)
				+ KbBindings.GetKeyChar(Key.Down)
				+ KbBindings.GetKeyChar(Key.Right)
				+ " (default)";
		}

		public override void Reset() {
			cursor = CursorPos.ZXC;
		}

		public void Accept(GameInput e) {
			switch (cursor) {
				case CursorPos.ZXC: KbBindings.SelectPreset(KbBindings.DefaultBindings); break;
				case CursorPos.ASD: KbBindings.SelectPreset(KbBindings.PresetASDBindings); break;
				case CursorPos.JKL: KbBindings.SelectPreset(KbBindings.PresetJKLBindings); break;
				case CursorPos.Modifiers: KbBindings.SelectPreset(KbBindings.PresetModsBindings); break;
				case CursorPos.WASD: KbBindings.SelectPreset(KbBindings.PresetWASDBindings); break;
				default: return;
			}
			// Reached only after a preset was applied; an unknown cursor value returns above
			// without closing.
			if (Close != null) Close(e);
		}

		public void Move(InputDirection dir, GameInput e) {
			if (dir == InputDirection.None) return;
			if (dir == InputDirection.Up || dir == InputDirection.Down) {
				// Wraps at both ends: Up from ZXC (0) gives -1, which becomes WASD (4); Down from
				// WASD gives 5, which becomes ZXC. Left and Right leave the cursor as it is but
				// still play the move sound.
				cursor += (dir == InputDirection.Up ? -1 : 1);
				CursorPos maxPos = allOptions[allOptions.Length - 1];
				if (cursor < CursorPos.ZXC) cursor = maxPos;
				if (cursor > maxPos) cursor = CursorPos.ZXC;
			}
			Menu.PlayMoveSound();
		}

		/// <summary>
		/// Sorted by integer value, so the last element is the highest position, which Move uses as
		/// the wrap target.
		/// </summary>
		static CursorPos[] allOptions = EnumHelper.GetValues<CursorPos>()
			.OrderBy(v => (int)v).ToArray();

		public override void Render(SpriteBatch batch, int x, int y, Palette pal) {
			base.Render(batch, x, y, pal);
			// Text is drawn after the batch is ended; BeginPalette at the end reopens it before
			// Render returns.
			batch.End();
			const int lineHeight = 16, firstMargin = 8;
			int offset = y + firstMargin;
			int center = Calc.Floor(x + (Rect.Width * Core.TileSize) / 2);
			double defaultTextWidth = MainFont.Measure(defaultText).Width;
			// Every row starts at this x, which centres the default-line text, e.g. a centre of
			// 120 and a width of 100 give 70.
			double indentX = center - (defaultTextWidth / 2);

			int curY = offset;
			foreach (CursorPos pos in allOptions) {
				string dirs = KbBindings.GetKeyChar(Key.Up) + KbBindings.GetKeyChar(Key.Left)
					+ KbBindings.GetKeyChar(Key.Down) + KbBindings.GetKeyChar(Key.Right);
				// The label falls back to the enum name, and the default suffix is added only on
				// the ZXC row.
				string movKey = pos.ToStringCached((int)pos), defText = "";
				switch (pos) {
					case CursorPos.ZXC:
						movKey = KbBindings.GetKeyChar(Key.Z, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.X, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.C, Core.Container.Input);
						defText = " " + DefaultText;
						break;
					case CursorPos.ASD:
						movKey = KbBindings.GetKeyChar(Key.A, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.S, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.D, Core.Container.Input);
						break;
					case CursorPos.JKL:
						movKey = KbBindings.GetKeyChar(Key.J, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.K, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.L, Core.Container.Input);
						break;
					case CursorPos.Modifiers:
						movKey = KbBindings.GetKeyChar(Key.LeftShift)
							+ KbBindings.GetKeyChar(Key.LeftAlt)
							+ KbBindings.GetKeyChar(Key.Space);
						break;
					case CursorPos.WASD:
						movKey = KbBindings.GetKeyChar(Key.J, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.K, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.L, Core.Container.Input);
						dirs = KbBindings.GetKeyChar(Key.W, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.A, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.S, Core.Container.Input)
							+ KbBindings.GetKeyChar(Key.D, Core.Container.Input);
						break;
				}
				string name = movKey + " + " + dirs + defText;
				MainFont.Draw(Core.KeyboardFont , name, new Vector2(indentX, curY), Core.Colors.TextColor, Core.Colors.TextStroke);
				curY += lineHeight;
			}

			double cursorX = indentX;
			// Relies on enum values matching row order: JKL (2) lands at offset + 32.
			int cursorY = offset + ((int)cursor * lineHeight);
			Menu.DrawCursor(batch, new Vector2(cursorX - 2, cursorY), true);
			batch.BeginPalette();
		}

		public CursorPos CurrentCursor { get { return cursor; } }

		#endregion

		public enum CursorPos {
			ZXC, ASD, JKL, Modifiers, WASD,
		}
	}
}
