/*
 * Draws a character's dialog box as a postcard. The game state, when present, supplies the
 * palette, the stamp frame and the icon frame. The static helpers compute the stamp position and
 * draw the shadow, stamp and icon, so a postcard can also be decorated outside this character's
 * own dialog box.
 */
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Scenes
{
	public class PostcardCharacter : Character
	{
		public PostcardCharacter(string internalName, string displayName, Palette dialogBoxPal, AssetType portrait)
			: base(internalName, displayName, dialogBoxPal, portrait)
		{
		}

		public static Vector2 GetStampPos(double postcardX, double postcardY, bool mirror)
		{
			return GetStampPos(postcardX, postcardY, PostcardSprite.Width,
				Assets.Get<ISprite>(AssetType.Stamp).GetEmote(defaultAnimState, false, 1).Width, mirror);
		}

		/// <summary>
		/// The stamp's right edge sits 12 px inside the background's right edge, or 88 px inside
		/// when mirrored, and its top is 5 px down. For example, x 10 with width 160 and stamp 20
		/// gives 138, or 62 when mirrored. Floor snaps the result to whole pixels.
		/// </summary>
		public static Vector2 GetStampPos(double postcardX, double postcardY, int backgroundWidth, int stampWidth, bool mirror)
		{
			if (!mirror)
			{
				return new Vector2(postcardX + backgroundWidth - 12 - stampWidth,
					postcardY + 5).Floor();
			}
			else
			{
				return new Vector2(postcardX + backgroundWidth - 88 - stampWidth,
					postcardY + 5).Floor();
			}
		}

		public override void DecorateDialogBoxBackground(SpriteBatch batch, Vector2 pos, bool mirror)
		{
			// Both values default to 0 without a game state. Frames are requested as index + 1, so
			// stamp 0 uses emote frame 1.
			var stamp = 0;
			var icon = 0;
			if (Core.GameState != null)
			{
				stamp = Core.GameState.Stamp;
				icon = Core.GameState.StampIcon;
			}
			DecoratePostcard(batch, pos,
				CustomBackground,
				Assets.Get<ISprite>(AssetType.Stamp).GetEmote(defaultAnimState, false, stamp + 1),
				Assets.Get<ISprite>(AssetType.StampIcon).GetEmote(defaultAnimState, false, icon + 1),
				DialogBoxPal.ToColor(), mirror);
		}

		public static void DecoratePostcard(SpriteBatch batch, Vector2 pos, ISpriteFrame background, ISpriteFrame stamp, ISpriteFrame icon,
			Color paletteColor, bool mirror)
		{
			var stampPos = GetStampPos(pos.X, pos.Y, background.Width, stamp.Width, mirror);

			// Only the background's width is used here; it is not drawn in this batch. The shadow,
			// stamp and icon are drawn in that order, and the icon shares the stamp's position so
			// it lands on top.
			batch.BeginPalette();
			ISpriteFrameExtensions.Draw(batch, PostcardShadowSprite, pos, paletteColor, 0.0f);
			ISpriteFrameExtensions.Draw(batch, stamp, stampPos, paletteColor, 0.0f);
			ISpriteFrameExtensions.Draw(batch, icon, stampPos, paletteColor, 0.0f);
			batch.End();
		}

		public override ISpriteFrame CustomBackground => PostcardSprite;

		/// <summary>
		/// One shared AnimState serves every static sprite lookup in this class.
		/// </summary>
		static AnimState defaultAnimState = new AnimState();

		public static ISpriteFrame PostcardSprite
		{
			get { return Assets.Get<ISprite>(AssetType.Postcard).GetIdle(defaultAnimState, false); }
		}

		public static ISpriteFrame PostcardShadowSprite
		{
			get { return Assets.Get<ISprite>(AssetType.PostcardShadow).GetIdle(defaultAnimState, false); }
		}

		public override Point BackgroundOffset { get { return new Point(0, 6); } }

		/// <summary>
		/// While a game state exists, the getter returns that state's postcard palette, so a value
		/// assigned through the setter is read back only when there is no game state.
		/// </summary>
		public override Palette DialogBoxPal { get
			{
				if (Core.GameState == null)
				{
					return base.DialogBoxPal;
				}
				return Core.GameState.PostcardPalette;
			} set => base.DialogBoxPal = value; }
	}
}
