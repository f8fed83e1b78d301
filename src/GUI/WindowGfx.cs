/*
 * Supplies the tile frames for window borders in two styles, Opaque and Trans, each a shared
 * readonly instance. Both read the Window sprite asset with one shared animation state, and every
 * property looks its frame up again on access. Opaque uses the idle frame as Blank and emote
 * indices 1-8 for its corners and edges; Trans uses the moving frame and indices 9-16. Both styles
 * return the crouching frame as Slot.
 */
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public static class WindowGfx
    {
        public static readonly GfxOpaque Opaque = new();
        public static readonly GfxTrans Trans = new();

        private static AnimState windowState = new();

        /// <summary>
        /// The corner, edge and Blank frames are what WindowRect.RenderWindow picks from by cell
        /// position; Slot is an extra frame that RenderWindow does not draw.
        /// </summary>
        public interface IGfxType
        {
            ISpriteFrame Blank { get; }
            ISpriteFrame Slot { get; }

            ISpriteFrame TopLeft { get; }
            ISpriteFrame TopRight { get; }
            ISpriteFrame BottomRight { get; }
            ISpriteFrame BottomLeft { get; }

            ISpriteFrame Top { get; }
            ISpriteFrame Right { get; }
            ISpriteFrame Bottom { get; }
            ISpriteFrame Left { get; }
        }

        public class GfxOpaque : IGfxType
        {
            public ISpriteFrame Blank => Assets.Get<ISprite>(AssetType.Window).GetIdle(windowState, false);
            public ISpriteFrame Slot => Assets.Get<ISprite>(AssetType.Window).GetCrouching(windowState, false);

            public ISpriteFrame TopLeft => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 1);
            public ISpriteFrame TopRight => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 2);
            public ISpriteFrame BottomRight => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 3);
            public ISpriteFrame BottomLeft => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 4);

            public ISpriteFrame Top => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 5);
            public ISpriteFrame Right => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 6);
            public ISpriteFrame Bottom => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 7);
            public ISpriteFrame Left => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 8);
        }


        public class GfxTrans : IGfxType
        {
            public ISpriteFrame Blank => Assets.Get<ISprite>(AssetType.Window).GetMoving(windowState, false);
            public ISpriteFrame Slot => Assets.Get<ISprite>(AssetType.Window).GetCrouching(windowState, false);

            public ISpriteFrame TopLeft => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 9);
            public ISpriteFrame TopRight => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 10);
            public ISpriteFrame BottomRight => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 11);
            public ISpriteFrame BottomLeft => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 12);

            public ISpriteFrame Top => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 13);
            public ISpriteFrame Right => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 14);
            public ISpriteFrame Bottom => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 15);
            public ISpriteFrame Left => Assets.Get<ISprite>(AssetType.Window).GetEmote(windowState, false, 16);
        }
    }
}
